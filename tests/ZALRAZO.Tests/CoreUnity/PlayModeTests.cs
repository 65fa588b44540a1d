using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	public class PlayModeTests
	{
		[Fact]
		public void StateChangesAreAnnouncedOnceWithTheOldStateStillCurrent()
		{
			var item = new PlayMode.StateItem("Test");
			var seen = new List<string>();
			// The handler reads item.state, which shows the old state is still current while the
			// event runs.
			item.StateChanged += (from, to) => seen.Add($"{from}>{to} while {item.state}");

			item.state = PlayMode.State.AboutToPlay;
			Assert.True(item.aboutToPlay);
			// Setting the same state again raises nothing.
			item.state = PlayMode.State.AboutToPlay;
			item.state = PlayMode.State.CompilingWhilePlaying;
			Assert.True(item.isCompiling);
			// Init sets the state without raising StateChanged.
			item.Init(PlayMode.State.Playing);
			Assert.True(item.isPlaying);

			Assert.Equal(new[] { "Stopped>AboutToPlay while Stopped", "AboutToPlay>CompilingWhilePlaying while AboutToPlay" }, seen);
		}

		[Fact]
		public void PlayModeChangedFollowsTheEditorState()
		{
			var seen = new List<PlayMode.State>();
			System.Action<PlayMode.State, PlayMode.State> handler = (from, to) => seen.Add(to);
			// The editor item is shared and static. Its state is saved and put back in finally so
			// that other tests see it unchanged.
			PlayMode.State editorState = PlayMode.editor.state;
			PlayMode.PlayModeChanged += handler;
			try
			{
				PlayMode.editor.state = PlayMode.State.Paused;
			}
			finally
			{
				PlayMode.PlayModeChanged -= handler;
				PlayMode.editor.state = editorState;
			}
			Assert.Equal(new[] { PlayMode.State.Paused }, seen);
		}
	}
}
