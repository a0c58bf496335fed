// The engine's names for OpenTK's GL enums: callers pass these straight to GL as blend factors and
// primitive modes, so they are the OpenTK types themselves.
global using BlendSrc = OpenTK.Graphics.OpenGL.BlendingFactorSrc;
global using BlendDest = OpenTK.Graphics.OpenGL.BlendingFactorDest;
global using ShapeDrawMode = OpenTK.Graphics.OpenGL.BeginMode;
global using BeginModeEnum = OpenTK.Graphics.OpenGL.BeginMode;
