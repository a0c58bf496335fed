/*
 * Runs scripts end to end and checks their results and their effects on shared script variables,
 * the current scene and the current profile. Each script is compiled through ScriptInstance and
 * run with Execute<T>. ScriptManager is initialised once in the static constructor, and script
 * variables persist across runs, so each test uses its own scrTest-prefixed names. LogCatcher lets
 * a test assert on logged errors inside its using block. UseNewScene and UseNewProfile replace the
 * global scene and profile before the tests that depend on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class ScriptingTests
    {
        /// <summary>
        /// Runs before the first use of this class in the process, so every helper and test below
        /// finds ScriptManager already initialised.
        /// </summary>
        static ScriptingTests()
        {
            ScriptManager.Init();
        }

        /// <summary>
        /// Records the text of every log message raised while it is alive: it registers in the
        /// constructor and unregisters in Dispose, so capture is limited to the using block that
        /// owns it.
        /// </summary>
        private class LogCatcher : ILogMessageListener, IDisposable
        {
            public readonly List<string> Messages = new List<string>();

            public LogCatcher()
            {
                Log.AddLogMessageListener(this);
            }

            public void OnMessageAdded(string message, DebugLevel debugLevel)
            {
                // The debug level is dropped; tests match on message text only.
                Messages.Add(message);
            }

            public void Dispose()
            {
                Log.RemoveLogMessageListener(this);
            }
        }

        /// <summary>
        /// Compiles and runs in one step. The failure test below shows that compile and run errors
        /// come back as default-like values rather than exceptions.
        /// </summary>
        private static T Run<T>(string source)
        {
            return ScriptInstance.TryCreateScript(source).Execute<T>();
        }

        private static Scene UseNewScene()
        {
            // Replaces the global current scene. Entities constructed after this call are the ones
            // the scene test's script functions reach.
            SceneManager.CurrentScene = new Scene(new CullingSystemBruteForce());
            return SceneManager.CurrentScene;
        }

        private static void UseNewProfile()
        {
            // Gives each call its own temporary folder with a trailing separator, so the
            // concatenations below name subfolders, for example root followed by "user" and a
            // separator.
            string root = Path.Combine(Path.GetTempPath(), "te-scripting-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            FileHandling.PathGame = root;
            FileHandling.PathUserData = root + "user" + Path.DirectorySeparatorChar;
            // The profiles folder is created only after both paths are assigned and before the
            // profile is added.
            Directory.CreateDirectory(FileHandling.PathProfiles);
            ProfileManager.AddProfile("scrtest");
            // Progress keys live in the current profile, so the animated entity test needs this
            // profile set as current.
            Assert.True(ProfileManager.SetCurrentProfile("scrtest", false));
        }

        [Fact]
        public void CompiledScriptRunsManyTimesWithParametersAndTopLevelReturn()
        {
            // Traced: the counter starts at 10. The first run makes it 11, and 11 > 11 is false,
            // so it returns 'first'. The second run makes it 12 and returns 'second', showing the
            // compiled script reruns against the same global variable.
            ScriptManager.SetVariable("scrTestCounter", 10);
            ScriptInstance script = ScriptInstance.TryCreateScript(
                "scrTestCounter = scrTestCounter + 1;\r\nif (scrTestCounter > 11) return 'second';\r\nreturn 'first';");

            Assert.Equal("first", script.Execute<string>());
            Assert.Equal("second", script.Execute<string>());
        }

        [Fact]
        public void RegisteredFunctionsGetScriptArgumentsAndNumbersBecomeTheExpectedType()
        {
            // The lambda concatenates its arguments, so 'a', 2 and true give "a2True": the script
            // number arrives as the double 2 and the bool prints as True.
            ScriptManager.RegisterFunction("scr_test_join", new Func<string, double, bool, string>((s, d, b) => s + d + b));

            Assert.Equal("a2True", Run<string>("return scr_test_join('a', 2, true);"));
            // 3.5 * 2 is 7 and is converted to int. 1 / 4 gives 0.25, so script division is not
            // integer division.
            Assert.Equal(7, Run<int>("return 3.5 * 2;"));
            Assert.Equal(0.25f, Run<float>("return 1 / 4;"));
        }

        [Fact]
        public void QueuedActionsRunAfterTheScriptThatQueuedThem()
        {
            // Even with a delay of 0, the queued append does not run inside the queuing script,
            // which still returns "outer". It has run by the time the next script reads the
            // variable.
            string outer = Run<string>("scrTestOrder = 'outer'; script_exec_delayed(\"scrTestOrder += ',inner';\", 0, false); return scrTestOrder;");

            Assert.Equal("outer", outer);
            Assert.Equal("outer,inner", Run<string>("return scrTestOrder;"));
        }

        [Fact]
        public void FaultyScriptsLogAndGiveTheDefaultAndLaterScriptsStillRun()
        {
            using (var log = new LogCatcher())
            {
                // Four failures in turn: a missing function logs a run error, a syntax error logs
                // a compile error, a number requested as string logs a type mismatch, and a bare
                // return logs a null result.
                Assert.Equal(0, Run<int>("return scr_test_missing_function(1);"));
                Assert.Contains(log.Messages, m => m.Contains("Error executing script"));

                Assert.Equal(0.0, Run<double>("return (;"));
                Assert.Contains(log.Messages, m => m.Contains("Error compiling script"));

                Assert.Equal("", Run<string>("return 5;"));
                Assert.Contains(log.Messages, m => m.Contains("wasn't of the expected type"));

                Assert.Equal(0, Run<int>("return;"));
                Assert.Contains(log.Messages, m => m.Contains("Script return value was null"));

                // A valid script after the failures must still run normally.
                Assert.Equal(3, Run<int>("return 3;"));
            }
        }

        [Fact]
        public void DynamicValueRunsAQuestionMarkScriptAndParsesPlainText()
        {
            // A leading '?' makes the text a script. The Serialize and DeSerialize round trip must
            // keep it a script that still evaluates to 42.
            DynamicValue script = new DynamicValue("?return 6 * 7;");
            Assert.Equal(42, script.GetValue<int>());
            DynamicValue reloaded = (DynamicValue)new DynamicValue().DeSerialize(script.Serialize());
            Assert.Equal(42, reloaded.GetValue<int>());

            // A plain string without '?' is parsed as text instead of being run.
            DynamicValue plain = "42";
            Assert.Equal(42, plain.GetValue<int>());
            using (var log = new LogCatcher())
            {
                DynamicValue notANumber = "forty";
                // Unparsable text gives 0 and logs a parse error.
                Assert.Equal(0, notANumber.GetValue<int>());
                Assert.Contains(log.Messages, m => m.Contains("Error parsing DynamicValue"));
            }
        }

        [Fact]
        public void EntityGroupAndNodeFunctionsActOnTheCurrentScene()
        {
            UseNewScene();
            // Node id 7 sits at x 120. The script disables the group and then reads node 7's x.
            TargetNode node = new TargetNode { TargetId = 7 };
            node.XPosition = 120;
            Entity member = new Entity { EntityGroup = "scrTestGroup" };

            Assert.Equal(120f, Run<float>("disable_entitygroup('scrTestGroup'); return node_get_x(7);"));
            Assert.False(member.Enabled);
            // The node has no group, so disabling the group leaves it enabled. An unknown id such
            // as 8 gives 0.
            Assert.True(node.Enabled);
            Assert.Equal(0f, Run<float>("return node_get_x(8);"));
        }

        [Fact]
        public void ProgressAnimatedEntityMovesToTheScriptedKeyframeWhenItsKeyIsAdded()
        {
            Scene scene = UseNewScene();
            UseNewProfile();
            // Keyframe 3 sits at (100, 50, 0). The keyframe number and the 0.5 s duration both
            // come from scripts evaluated by the entity.
            ProgressAnimatedEntity door = new ProgressAnimatedEntity();
            door.IsAnimated = true;
            door.AnimationPositions[3] = new Vector3D(100, 50, 0);
            door.AnimationProgressKey = "scrTestDoorOpen";
            door.AnimationNumScriptSourceCode = "return 3;";
            door.AnimationDurationScriptSourceCode = "return 0.5;";
            door.Init(null);

            // Adding the progress key is what starts the door's animation.
            Assert.True(Run<bool>("add_progress_general('scrTestDoorOpen'); return is_progress_general('scrTestDoorOpen');"));
            scene.InterpolatorManager.Update(0.25f, 0.25f);
            // After 0.25 of the 0.5 s duration the door is halfway, so x is 50, half of 100. A
            // second 0.25 s step lands exactly on the keyframe.
            Assert.Equal(50f, door.XPosition, 3);
            scene.InterpolatorManager.Update(0.25f, 0.25f);
            Assert.Equal(new Vector3D(100, 50, 0), door.Position);

            // A lift whose keyframe is a value key goes up to keyframe 3 and back down to keyframe 0.
            ProgressAnimatedEntity lift = new ProgressAnimatedEntity();
            lift.IsAnimated = true;
            lift.AnimationPositions[3] = new Vector3D(0, -80, 0);
            lift.AnimationProgressKey = "scrTestLiftFloor";
            lift.AnimationNumScriptSourceCode = "return get_value_progress_key_int('scrTestLiftFloor');";
            lift.AnimationDurationScriptSourceCode = "return 0.5;";
            lift.Init(null);
            Run<bool>("add_or_set_value_progress_key_int('scrTestLiftFloor', 3); return true;");
            // A full 0.5 s step moves the lift to keyframe 3's y of -80. Resetting the value key
            // to 0 then returns it to 0.
            scene.InterpolatorManager.Update(0.5f, 0.5f);
            Assert.Equal(-80f, lift.YPosition, 3);
            Run<bool>("add_or_set_value_progress_key_int('scrTestLiftFloor', 0); return true;");
            scene.InterpolatorManager.Update(0.5f, 0.5f);
            Assert.Equal(0f, lift.YPosition, 3);
        }
    }
}
