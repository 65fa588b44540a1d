using System.Collections.Generic;
using ZALRAZO.Unity.SystemProcess;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	public class ExternalProcessTests
	{
		class ProbeProcess : ExternalProcess
		{
			public ProbeProcess() : base(false) { }
			public MessageQueue queue => pendingMessages;
		}

		[Fact]
		public void TaggedOutputLinesOfAChildProcessBecomeMessages()
		{
			var process = new ProbeProcess();
			var raised = new List<string>();
			int started = 0, exited = 0;
			process.OnMessage += (id, type, values) => raised.Add($"{id} {type} {string.Join(",", values)}");
			process.OnStart += () => started++;
			process.OnExit += () => exited++;

			// The child sleeps first, so it is still running when the parent lowers its priority.
			string script = "sleep 0.5; echo '#1|#PROGRESS#|Build|Compiling|0.5'; echo plain; echo '#2|#TEXT#|Title|Hello'; echo '#3|#PROGRESSEND#|Build'; echo '#4|#UNKNOWN#|x'";
			// The whole script is one quoted argument to sh -c. Join waits for the run to end, so
			// the counters and lists are complete before the asserts.
			process.Execute("/bin/sh", new List<string> { "-c", "\"" + script + "\"" }).Join();

			Assert.Equal(1, started);
			Assert.Equal(1, exited);
			// Every tagged line is raised, and an unknown tag comes through as None. The untagged
			// "plain" line raises nothing.
			Assert.Equal(new[] { "#1 Progress Build,Compiling,0.5", "#2 Text Title,Hello", "#3 ProgressEnd Build", "#4 None x" }, raised);
			var messages = process.queue.ToArray();
			// Only Progress, Text and ProgressEnd lines are queued. The None line is raised but
			// not queued.
			Assert.Equal(3, messages.Length);
			Assert.Equal((Logging.Type.Progress, "Build", "Compiling", 0.5f), (messages[0].type, messages[0].title, messages[0].text, messages[0].value));
			Assert.Equal((Logging.Type.Text, "Title", "Hello"), (messages[1].type, messages[1].title, messages[1].text));
			Assert.Equal((Logging.Type.ProgressEnd, "Build"), (messages[2].type, messages[2].title));
			// Kill returns false once the child has already exited.
			Assert.False(process.Kill());
		}
	}
}
