/*
 * Compiles JavaScript once with Jint and runs it on the shared ScriptManager engine, converting
 * the result to a requested CLR type. During a run the instance sits on a static stack, so code
 * called from the script can reach it through CurrentlyExecutingScript and queue work with
 * AddPostScriptAction. AfterScriptExecution runs that work and pops the stack on every exit path.
 * Failures are logged and the caller gets a default value instead of an exception. Source that
 * fails to compile yields an instance running a program that returns 0.
 */
using System;
using System.Collections.Generic;
using Jint;
using Jint.Expressions;

namespace TE
{
	public class ScriptInstance
	{
		// Jint.Expressions.Program is compiled on creation, but it can be run on multiple Engines simultaneously. 

		Program program;

		List<Action> postScriptExecutableActions = new List<Action>();
	
		private ScriptInstance(Program program)
		{
			this.program = program;
		}

		internal static ScriptInstance CurrentlyExecutingScript
		{
			// Stack.Peek throws InvalidOperationException when no script is running.
			get { return ScriptInstance.currentlyExecutingScriptStack.Peek(); }
		}

		public T Execute<T>()
		{
			return (T)Execute(typeof(T));
		}

		public object Execute(Type expectedReturnType)
		{
			try
			{
				ScriptInstance.currentlyExecutingScriptStack.Push(this);
				object result = null;
				result = ScriptManager.Engine.Run(program);

				if (result != null)
				{
					// Exact type match is required, except for the double-to-int and
					// double-to-float cases below, because script numbers arrive as double.
					Type returnedType = result.GetType();
					if (returnedType == expectedReturnType)
					{
						AfterScriptExecution();
						return result;
					}
					else if (returnedType == typeof(double) && expectedReturnType == typeof(int))
					{
						// Convert.ToInt32 rounds to nearest with ties to even: 3.7 becomes 4 and
						// 2.5 becomes 2.
						int convertedResult = Convert.ToInt32(result);
						AfterScriptExecution();
						return convertedResult;
					}
					else if (returnedType == typeof(double) && expectedReturnType == typeof(float))
					{
						AfterScriptExecution();
						return (float)Convert.ToSingle(result);
					}
					else
					{
						// A mismatch falls through to the default-value path below, which pops the
						// stack once.
						Log.Write("Script return value wasn't of the expected type.", DebugLevel.Warning);
					}
				}
				else
				{
					// A null expected type means the caller wants no value, so a null result
					// counts as success.
					if (expectedReturnType == null)
					{
						AfterScriptExecution();
						return null;
					}
					else
					{
						Log.Write("Script return value was null. All scripts should return a value.", DebugLevel.Warning);
					}
				}

			}
			catch (Exception e)
			{
				Log.Write("Error executing script: " + e.Message, DebugLevel.Warning);
			}
			// Reached after a mismatch, an unexpected null or an exception; the success paths have
			// already returned.
			AfterScriptExecution();

			Log.Write("Returning an instance of expected return type default value.");
			if (expectedReturnType == null)
			{
				return null;
			}

			// String has no parameterless constructor, so Activator would throw; the empty string
			// is used instead.
			if (expectedReturnType == typeof(string))
			{
				return "";
			}

			// Value types yield their zero value, such as 0 for int or false for bool.
			return Activator.CreateInstance(expectedReturnType);
		}
	
		internal void AddPostScriptAction(Action action)
		{
			postScriptExecutableActions.Add(action);
		}

		public static ScriptInstance TryCreateScript(string sourceCode)
		{
			// Compile the actual source code 
			Program program = null;
			if (!string.IsNullOrEmpty(sourceCode))
			{
				try
				{
					program = JintEngine.Compile(sourceCode, true);
				}
				catch (Exception e)
				{
					Log.Write("Error compiling script: " + e.Message, DebugLevel.Warning);
				}
			}
			else
			{
				Log.Write("Script has no source code.", DebugLevel.Warning);
			}

			if (program != null)
			{
				return new ScriptInstance(program);
			}
			else
			{
				Log.Write("Returning default script.");
				return new ScriptInstance(defaultProgramDouble);
			}
		}

		private void AfterScriptExecution()
		{
			//Execute anny actions that might have been queued in the scope of the script
			for (int index = postScriptExecutableActions.Count - 1; index > -1; index--)
			{
				// Actions run last-queued first, each removed before it runs; an action queued
				// while this loop runs lands above the current index and is discarded by the Clear
				// below without running.
				Action action = postScriptExecutableActions[index];
				postScriptExecutableActions.RemoveAt(index);
				action();
			}
			postScriptExecutableActions.Clear();

			// Guards against popping an empty stack, which would throw.
			if (ScriptInstance.currentlyExecutingScriptStack.Count > 0)
			{
				ScriptInstance.currentlyExecutingScriptStack.Pop();
			}
			else
			{
				Log.Write("Trying to pop empty script stack on ScriptInstance.", DebugLevel.Warning);
			}
		}

		/// <summary>
		/// Fallback program used by TryCreateScript when compilation fails or the source is empty.
		/// </summary>
		static Program defaultProgramDouble = JintEngine.Compile("return 0;", true);
		static Program defaultProgramBoolean = JintEngine.Compile("return 0;", true);
		/// <summary>
		/// Shared by all instances; nested script runs push on top and pop in reverse order.
		/// </summary>
		static Stack<ScriptInstance> currentlyExecutingScriptStack = new Stack<ScriptInstance>();
	}
}
