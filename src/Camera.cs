/*
 * Converts between mouse positions, world points and HUD projection coordinates for a perspective
 * view where Z is the zoom axis. Mouse-to-world conversion takes the pixel offset from the
 * viewport centre and rotates it by the Z angle of GraphicsManager.Camera. It then divides by an
 * image-plane size derived from that camera's depth, rescales to projection units and adds that
 * camera's X and Y. HUD conversions ignore the camera and only rescale between window pixels and
 * projection size.
 */
using System;
using System.Linq;
using AdvanceMath;

namespace TE
{
	public class Camera
	{
		//z axis is the zoomaxis, the others are normal, left to right, up to down

		public Vector3D Angle;
		public Vector3D Position;

		/// <summary>
		/// Captured once in the constructor, so replacing Globals.RenderWindow later does not
		/// update it for the mouse and HUD pixel conversions.
		/// </summary>
		IDisplayWindow renderWindow;

		/// <summary>
		/// Near plane. Default is 65f.
		/// </summary>
		public float NearPlaneZ;
		/// <summary>
		/// Far plane. Default is 64000f.
		/// </summary>
		public float FarPlaneZ;

		public Camera()
		{
            renderWindow = Globals.RenderWindow;
            NearPlaneZ = 65f;
            FarPlaneZ = 64000f;
		}

		public float Fov
		{
			get
			{
				return 1.5707964f;
			}
		}
		public float Ratio
		{
            get
            {
                return Globals.RenderWindow.ViewportAspectratio.X / Globals.RenderWindow.ViewportAspectratio.Y;
            }
		}

		public Vector2D MouseToWorldPoint(Vector2D mousePos)
		{
            float realScreenW = renderWindow.ProjectionSize.X;
            // Projection units per viewport pixel. The divisor is clamped to at least 1 so a
            // zero-width viewport cannot divide by zero. Example: a projection 1600 wide over an
            // 800-pixel viewport gives 2.
            float scalerW = realScreenW / Math.Max(1, renderWindow.ViewportSizeOnScreenpixels.X);

			float xa = mousePos.X;
            xa = mousePos.X - renderWindow.ViewportOffsetOnScreenpixels.X;
            xa -= renderWindow.ViewportSizeOnScreenpixels.X * 0.5f;

			float ya = mousePos.Y;
            ya = mousePos.Y - renderWindow.ViewportOffsetOnScreenpixels.Y;
			ya -= renderWindow.ViewportSizeOnScreenpixels.Y * 0.5f;
			Vector2D vel = new Vector2D(xa, ya);
			vel = Vector2D.Rotate(GraphicsManager.Camera.Angle.Z.ToRadians(), vel);

			if (GraphicsManager.Camera.Position.Z != 0)
			{
				// Example: projection 1600 wide and camera Z -800 give 1600 / 800 * 0.5 = 1, so a
				// 100-pixel offset stays 100, and scalerW 2 later makes it 200.
				float imagePlaneSize = realScreenW / -GraphicsManager.Camera.Position.Z * 0.5f;
				vel.X = (vel.X / imagePlaneSize);
				vel.Y = (vel.Y / imagePlaneSize);
			}
			else
			{
				// At camera depth zero every mouse position maps to the camera's X and Y.
				vel.X = 0;
				vel.Y = 0;
			}

			vel *= scalerW;
			vel.X = vel.X + GraphicsManager.Camera.Position.X;
			vel.Y = vel.Y + GraphicsManager.Camera.Position.Y;
			return new Vector2D(vel.X, vel.Y);
		}

		public Vector2D MouseToWorldPoint(Vector2D mousePos, float zDepth)
		{
            float realScreenW = renderWindow.ProjectionSize.X;
            float scalerW = realScreenW / Math.Max(1, renderWindow.ViewportSizeOnScreenpixels.X);

            float xa = mousePos.X - renderWindow.ViewportOffsetOnScreenpixels.X;
            xa -= renderWindow.ViewportSizeOnScreenpixels.X * 0.5f;

            float ya = mousePos.Y - renderWindow.ViewportOffsetOnScreenpixels.Y;
			ya -= renderWindow.ViewportSizeOnScreenpixels.Y * 0.5f;
			Vector2D vel = new Vector2D(xa, ya);
			vel = Vector2D.Rotate(GraphicsManager.Camera.Angle.Z.ToRadians(), vel);

			if (GraphicsManager.Camera.Position.Z != 0)
			{
                // Depth here is the camera's distance to the plane at zDepth, so points on farther
                // planes spread out more for the same mouse offset.
                float imagePlaneSize = realScreenW / -(GraphicsManager.Camera.Position.Z - zDepth) * 0.5f;
				vel.X = (vel.X / imagePlaneSize);
				vel.Y = (vel.Y / imagePlaneSize);
			}
			else
			{
				vel.X = 0;
				vel.Y = 0;
			}

			vel *= scalerW;
			vel.X = vel.X + GraphicsManager.Camera.Position.X;
			vel.Y = vel.Y + GraphicsManager.Camera.Position.Y;
			return new Vector2D(vel.X, vel.Y);
		}

		public Vector2D MouseToHudPoint(Vector2D mousePos)
		{
            float offsetX = renderWindow.ViewportOffsetOnScreenpixels.X;
            float offsetY = renderWindow.ViewportOffsetOnScreenpixels.Y;

            // Viewport pixels span the window minus the offset on both sides. Example: a window
            // 1000 wide with offset 100 and projection 1600 gives 1600 / 800 = 2, so mouse X 500
            // maps to (500 - 100) * 2 = 800.
            float scaleX = (float)renderWindow.ProjectionSize.X / (renderWindow.Width - offsetX * 2);
            float scaleY = (float)renderWindow.ProjectionSize.Y / (renderWindow.Height - offsetY * 2);

            Vector2D vel = new Vector2D((mousePos.X - offsetX) * scaleX, (mousePos.Y - offsetY) * scaleY);
            return vel;
        }

        #region Coordinate Convertion

        public Vector2D WorldPointToRelativeScreenCoordinates(Vector3D worldPos)
		{
			return WorldPointToRelativeScreenCoordinates(worldPos, Position, Angle.Z, Ratio);
		}

        public Vector2D WorldPointToHudProjectionCoordinates(Vector3D worldPos)
        {
            Vector2D pos = WorldPointToRelativeScreenCoordinates(worldPos);
            // Maps a -1..1 range onto 0..1 before scaling by projection size, so a point at
            // relative 0 lands at half the projection size.
            pos += new Vector2D(1, 1);
            pos *= 0.5f;

            pos.X = pos.X * Globals.RenderWindow.ProjectionSize.X;
            pos.Y = pos.Y * Globals.RenderWindow.ProjectionSize.Y;

            return pos;
        }

        public Vector2D HudPointToViewportPixelCoords(Vector2D hudPos)
        {
            float offsetX = renderWindow.ViewportOffsetOnScreenpixels.X;
            float offsetY = renderWindow.ViewportOffsetOnScreenpixels.Y;

            float scaleX = (float)renderWindow.ProjectionSize.X / (renderWindow.Width - offsetX * 2);
            float scaleY = (float)renderWindow.ProjectionSize.Y / (renderWindow.Height - offsetY * 2);

            // Inverts MouseToHudPoint: with the same numbers, HUD X 800 gives 800 / 2 + 100 = 500.
            Vector2D vel = new Vector2D(hudPos.X / scaleX + offsetX, hudPos.Y / scaleY + offsetY);
            return vel;
        }

        public static Vector2D WorldPointToRelativeScreenCoordinates(Vector3D worldPos, Vector3D cameraPos, float cameraAngleDegrees, float ratio)
		{
			worldPos -= cameraPos;
			// Perspective divide by depth relative to the camera. A point at the camera's own Z
			// gives infinite or NaN components.
			worldPos.X = worldPos.X / worldPos.Z;
			worldPos.Y = worldPos.Y / worldPos.Z;
			Vector2D scrPos = new Vector2D(worldPos.X, worldPos.Y);
			scrPos.Rotate(cameraAngleDegrees.ToRadians());
			// Only Y is multiplied by the aspect ratio; X is left unscaled.
			scrPos.Y = scrPos.Y * ratio;
			return scrPos;
		}

        #endregion
	}
}
