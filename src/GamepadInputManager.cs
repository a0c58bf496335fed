namespace TE {
	using System;
	using Microsoft.Xna.FrameworkMono;
	


	/// <summary>
	/// Class that handles all gamepad inputs.
	/// </summary>
	public class GamepadInputManager {
		private readonly GamepadInput[] gamepadStates;
		private static bool joystickDisconnected = false, joystickConnected = false;
		private static int whichJoystick = 0;
		private static bool _isAnyGamepadConnected = false;


		/// <summary>
		/// Initializes a new instance of the <see cref="GamepadInputManager"/> class.
		/// </summary>
		internal GamepadInputManager() {
			GamepadCount = 4;
			gamepadStates = new GamepadInput[GamepadCount];
			gamepadStates[0] = new GamepadInput(PlayerIndex.One);
			gamepadStates[1] = new GamepadInput(PlayerIndex.Two);
			gamepadStates[2] = new GamepadInput(PlayerIndex.Three);
			gamepadStates[3] = new GamepadInput(PlayerIndex.Four);
		}

		internal readonly int GamepadCount;
		
		/// <summary>
		/// Gets a value indicating if any gamepad is connected.
		/// </summary>
		public static bool IsAnyGamepadConnected {
			get {
				bool val = _isAnyGamepadConnected && PrivateConfig.GamePadEnabled;
				return val;
			}
			private set {
				_isAnyGamepadConnected = value;
			}
		}


		public static bool IsAnyGamepadConnectedEvenIfGamepadsAreDisabled {
			get {
				return _isAnyGamepadConnected;
			}
			private set {
				_isAnyGamepadConnected = value;
			}
		}
		
		/// <summary>
		/// Update all gamepad states.
		/// </summary>
		/// <param name="deltatime">Game time since the last update.</param>
		internal void Update(float deltatime) {
			bool globalConnectedState = false;
			
			for (int i = 0; i < GamepadCount; i++) {
				GamepadInput gp = gamepadStates[i];
				if (joystickDisconnected && i == whichJoystick) {
					gp.IsJustDisconnected = true;
					joystickDisconnected = false;
				}
				
				if (joystickConnected && i == whichJoystick) {
					gp.IsJustConnected = true;
					joystickConnected = false;
				}
				
				gamepadStates[i].Update(deltatime);
				
				if (gp.IsConnected) {
					globalConnectedState = true;
				}
			}
			
			// If isAnyGamepadConnected ws changed invalidate all bindings
			bool bindInvalid = false;
			if (IsAnyGamepadConnected != globalConnectedState) {
				bindInvalid = true;
			}
			IsAnyGamepadConnected = globalConnectedState;
			
			if (bindInvalid) {
				InputManager.OnInputBindingsChanged();
			}
			
			
		}//Update


		/// <summary>
		/// Gets the gamepad.
		/// </summary>
		/// <param name="index">Index of the gamepad.</param>
		/// <returns>Returns input of the gamepad.</returns>
		internal GamepadInput GetGamepad(int index) {
			return gamepadStates[index];
		}
		
		internal static void OnJoystickConnected(int which) {
			Log.Write("Joystick connected!");
			joystickConnected = true;
			whichJoystick = which;
		}

		internal static void OnJoysticDisconnected(int which) {
			Log.Write("Joystick disconnected!");
			joystickDisconnected = true;
			whichJoystick = which;
		}


	}
	
	
}
