using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Stereo;
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UI {
	public class UIRoot : MonoBehaviour {

		// Properties
		public Vector3 defaultPosition = new Vector3(1000, 1000, 1000);

		// Componants
		[SerializeField][Required] private UICanvas _canvas;
		public UICanvas canvas {
			get {
				if (_canvas == null)
					_canvas = gameObject.GetComponentInChildren<UICanvas>(true);
				return _canvas;
			}
		}

		public Sprite cursor;

		[System.NonSerialized] private UIScreen _screen;
		public UIScreen screen {
			get {
				if (_screen == null)
					_screen = gameObject.GetComponentInChildren<UIScreen>(true);
				return _screen;
			}
		}

		[SerializeField] private bool _isCollaborative = true;

		// Content
		private GameObject _modal;
		private int _modalCount = 0;
		private bool _modalForce = false;

		private void Awake() {
			if (_isCollaborative)
				UIStretchToParent.ClearStaticCache();
		}
		private IEnumerator Start() {
			if (!_isCollaborative)
				yield return Init();
		}
		public IEnumerator Init(IUser collaborativeUser = null) {
			if (_isCollaborative)
			{
				Cursors.SetCollaborativeCursorSprite(cursor);
			}
			RectUpdate();
			if (screen != null)
				screen.Init();
			yield return null;
			if (_isCollaborative)
			{
				UICollaborativeView collaborativeView = GetComponentInChildren<UICollaborativeView>();
				if (collaborativeView != null)
				{
					collaborativeView.Init(collaborativeUser);
					_modal = collaborativeView.modal;
				}
				UIFlatAndroidCanvas cavernView = GetComponentInChildren<UIFlatAndroidCanvas>();
				if (cavernView != null)
				{
					cavernView.Init();
				}
			}
			if (_modal != null)
			{
				UIBase.OnModalCountChange += ModalCountChange;
			}
			if (screen != null) {
				screen.OnScaleUpdate += () => {
					UIStretchToParent.PropagateToChildren(this.transform, this.transform);
				};
			}
			UIStretchToParent.PropagateToChildren(this.transform);
			yield return null;
		}

		private void Update() {
			RectUpdate();
		}

		public void RectUpdate() {
			if (NotifyManager.isActiveUserAssigned) {
				int row; int column; int rowPosition; int columnPosition;
				bool result = false;
				if (XREnvironment.isCave)
				{
					if (NotifyManager.instance.activeUser is CaveUser)
						result = NotifyManager.instance.activeUser.GetCollaborativeScreenSettings(out row, out column, out rowPosition, out columnPosition);
					else
					{
						MultiFacer.CaveSettings caveSettings;
						MultiFacer.Type type;
						MultiFacer.LoadType(out type, out caveSettings);
						MultiFacer.ExtractCollaborativeScreenSettings(caveSettings, out result, out row, out column, out rowPosition, out columnPosition);
					}
				}
				else
					result = NotifyManager.instance.activeUser.GetCollaborativeScreenSettings(out row, out column, out rowPosition, out columnPosition);

				if (screen != null) {
					screen.gameObject.SetActive(result);
					screen.row = row;
					screen.rowPosition = rowPosition;
					screen.column = column;
					screen.columnPosition = columnPosition;
				}
			}
			if (canvas != null && canvas.renderCamera != null && screen != null) {
				Rect rect = canvas.renderCamera.rect;
				rect.width = screen.GetWidthRatio();
				rect.height = screen.GetHeightRatio();
				if (rect.width == 1)
					rect.xMin = 0;
				else
					rect.xMin = (screen.columnPosition - 1) * screen.GetWidthRatio(); 
				if (rect.height == 1)
					rect.yMin = 0;
				else
					rect.yMin = (screen.rowPosition - 1) * screen.GetHeightRatio();
				canvas.renderCamera.rect = rect;
				canvas.renderCamera.transform.position = canvas.renderCamera.transform.position.X(screen.center.position.x);
				if (canvas.eventCamera != null)
				{
					canvas.eventCamera.rect = rect;
					canvas.eventCamera.transform.position = canvas.eventCamera.transform.position.X(screen.center.position.x);
				}
			}
		}

		private void OnGUI() {
			if (cursor && canvas != null && canvas.renderCamera != null && canvas.renderCamera.enabled) {
				Vector3 pos = Input.mousePosition;
				if (pos.x < 0 || pos.y < 0 || pos.x > Screen.width || pos.y > Screen.height) {
					if (Cursor.visible == false) {
						Cursor.visible = true;
					}
				} else {
					Cursors.DisplayCollaborativeCursor(pos);
				}
			} else {
				if (Cursor.visible == false) {
					Cursor.visible = true;
				}
			}
		}


		public bool modalForce {
			get { return _modalForce; }
			set {
				_modalForce = value;
				UpdateModalState();
			}
		}
		private void ModalCountChange(int modalCount) {
			_modalCount = modalCount;
			UpdateModalState();
		}
		private void UpdateModalState() {
			if (_modal != null)
				_modal.SetActive(modalForce || _modalCount > 0);
		}



#if UNITY_EDITOR
#pragma warning disable 0108
		private void OnValidate() {
			if (!EditorUtils.prefabStageActive) {
				this.transform.localPosition = defaultPosition;
			}
		}
#endif

		private void OnDestroy() {
			UIBase.OnModalCountChange -= ModalCountChange;
			typeof(UIBase).GetField("_modalCount",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.SetValue(null, 0);
			typeof(UIBase).GetField("_visibleCount",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.SetValue(null, 0);
		}
	}
}
