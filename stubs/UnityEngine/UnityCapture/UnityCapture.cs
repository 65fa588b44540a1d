// Stand-in for the UnityCapture asset (a virtual webcam fed by a camera): holds its settings, sends no frames.
using UnityEngine;

public class UnityCapture : MonoBehaviour
{
	public enum EResizeMode { DISABLED = 0, LINEAR = 1, LANDSCAPE = 2 }

	public EResizeMode ResizeMode = EResizeMode.DISABLED;
	public int TargetFrameRate = 60;
	public bool DoubleBuffering = false;
	public bool active;
	public Camera test;
}
