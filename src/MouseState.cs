/*
 * Holds one snapshot of mouse input: a state for each button, screen and world positions with
 * their deltas, and the wheel delta. The query methods read the button array, and Copy transfers a
 * whole snapshot into another existing instance.
 */
#region Using Directives

using System;

using AdvanceMath;

#endregion

namespace TE
{
	public class MouseState
	{
		#region Instance Fields
		internal KeyOrButtonState[] state;

		public Vector2D Position = new Vector2D();
		public Vector2D PositionDelta = new Vector2D();

		public float WheelDelta;

		public Vector2D WorldPosition = new Vector2D();
		public Vector2D WorldPositionDelta = new Vector2D();

		public readonly int ButtonCount;
		Array mouseButtons;
		#endregion

		#region Constructor
		public MouseState()
		{
			this.mouseButtons = EnumHelper.GetEnumValues(typeof(MouseButton));
			this.ButtonCount = this.mouseButtons.Length;
			// The array is indexed by casting a MouseButton to int, so button values must run from
			// zero to ButtonCount minus one.
			this.state = new KeyOrButtonState[this.ButtonCount];

			this.state.Initialize();
		}
		#endregion

		#region Instance Methods

		#region Public Methods
		public bool IsDown(MouseButton button)
		{
			var n = this.state[(int)button];
			return (n == KeyOrButtonState.Pressed ||
				n == KeyOrButtonState.JustPressed);
		}
		public bool IsJustPressed(MouseButton button)
		{
			return this.state[(int)button] == KeyOrButtonState.JustPressed;
		}
		public bool IsJustReleased(MouseButton button)
		{
			return this.state[(int)button] == KeyOrButtonState.JustUp;
		}
		public void Copy(ref MouseState stateToCopyTo)
		{
			// Copies into the target's existing array, which must be at least as long as this one.
			Array.Copy(this.state, stateToCopyTo.state, this.state.Length);
			stateToCopyTo.Position = this.Position;
			stateToCopyTo.PositionDelta = this.PositionDelta;

			stateToCopyTo.WheelDelta = WheelDelta;

			stateToCopyTo.WorldPosition = this.WorldPosition;
			stateToCopyTo.WorldPositionDelta = this.WorldPositionDelta;
		}
		#endregion

		#endregion
	}
}
