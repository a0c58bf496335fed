namespace TE
{
    /// <summary>
    /// Callback triggered by the CameraManager when a Camera Morph Directive was processessed, for scripting
    /// </summary>
    public delegate void CameraMorphDelegate(double targetX, double targetY, double targetZ,
        double targetAngle, double fadeInTime, double morphedTime, double fadeOutTime);
}
