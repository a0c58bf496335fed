/*
 * Keeps a value as its source string and converts it only when asked. GetValue parses the string
 * to the requested type through SerializationManager. A string that starts with "?" is instead
 * compiled once as a script, and the script is executed. The compiled script and the tried flag
 * are cached in the struct's own fields, so each copy of the struct keeps its own cache.
 */
namespace TE {
	using System;
	using System.ComponentModel;
	
	
	[TypeConverter(typeof(DynamicValueTypeConverter))]
	public struct DynamicValue : ITrueEngineSerializableDataType {
		
		private string value;
		private ScriptInstance compiledScript;
		/// <summary>
		/// Set once compilation has been tried, including when it failed, so a bad script is not
		/// compiled again.
		/// </summary>
		private bool triedCompile;



		public DynamicValue(string value) {
			this.value = value;
			compiledScript = null;
			triedCompile = false;
		}

		public string Source {
			get {
				if (value == null) {
					value = "";
				}
				return value;
			}
		}

		public bool HasContent {
			get {
				return !string.IsNullOrEmpty(this.value);
			}
		}

		
		public T GetValue<T>() {
			if (value == null) {
				value = "";
			}

			if (!triedCompile) {
				// Only a leading "?" marks a script. Any other string stays on the parse path and
				// never touches CompiledScript.
				if (value.StartsWith("?")) {
					compiledScript = CompiledScript;
				}
			}
			
			if (compiledScript != null) {
				return compiledScript.Execute<T>();
			} else {
				try {
					// If parsing throws, the source string is logged, the exception is handled,
					// and default(T) is returned, for example 0 for int.
					return (T)SerializationManager.ParseToType(typeof(T), value);
				} catch (Exception e) {
					Log.Write("Error parsing DynamicValue with source string " + value);
					e.Handle();
				}

				return default(T);
			}
		}

		public override bool Equals(object obj) {
			if (obj is DynamicValue) {
				DynamicValue otherDynamicValue = (DynamicValue)obj;
				return string.Equals(otherDynamicValue.value, value);
			} else if (obj == null || obj is string) {
				string str = obj as string;
				if (str != null) {
					if (string.IsNullOrEmpty(str)) {
						return string.IsNullOrEmpty(value);
					} else {
						return string.Equals(str, value);
					}
				} else {
					return value == null;
				}

			} else {
				return false;
			}
		}

		public static implicit operator string(DynamicValue val) {
			return val.GetValue<string>();
		}

		public static implicit operator DynamicValue(string str) {
			return new DynamicValue(str);
		}

		private ScriptInstance CompiledScript {
			get {
				if (compiledScript == null) {
					if (!triedCompile) {
						if (!string.IsNullOrEmpty(value)) {
							// The "?" marker is stripped before compiling, so "?x" compiles "x".
							compiledScript = ScriptInstance.TryCreateScript(value.Substring(1));
						}
					}
					triedCompile = true;
				}
				return compiledScript;
			}
		}

		public object Clone() {
			DynamicValue newVal = new DynamicValue(this.value);
			return newVal;
		}


		public string Serialize() {
			string ret = StringHelper.EncodeEscaped(this.Source);
			return ret;
		}

		/// <summary>
		/// Builds a new value from the unescaped string and leaves this instance unchanged.
		/// </summary>
		public object DeSerialize(string s) {
			s = StringHelper.DecodeEscaped(s);
			DynamicValue ret = new DynamicValue();

			ret.value = s;

			return ret;
		}
	}

}
