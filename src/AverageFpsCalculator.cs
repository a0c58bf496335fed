/*
 * Keeps a sliding window of recent frame-rate samples and reports their mean. The window starts
 * filled with 60, and each UpdateAverageFps call drops the oldest sample, appends the new one and
 * stores the mean that Fps returns.
 */
namespace TE
{
    public class AverageFpsCalculator
    {
        #region Private member variables
        private double[] fpsslice;
        private double lastfps;
        private double fpsaverage = 60;
        private int testslicelength;
        #endregion
        #region Public member methodes
        public AverageFpsCalculator(int testslicelength)
        {
            this.testslicelength = testslicelength;
            fpsslice = new double[testslicelength];
            // set default value
            for (int i = 0; i < testslicelength; i++)
            {
                fpsslice[i] = 60;
            }

        }

        public void UpdateAverageFps(double currentfps)
        {
            fpsaverage = 0d;
            for (int i = 0; i < testslicelength - 1; i++)
            {
                fpsslice[i] = fpsslice[i + 1];
                fpsaverage += fpsslice[i];
            }
            // The window length must be at least 1, or this write goes out of range. Example with
            // length 3 holding 60, 60, 60: updating with 30 shifts to 60, 60, 30, sums 150 and
            // stores 50.
            fpsslice[testslicelength - 1] = currentfps;
            fpsaverage += currentfps;
            lastfps = fpsaverage / testslicelength;
        }
        #endregion

        #region Properties
        public double Fps
        {
            get { return this.lastfps; }
        }
        #endregion
    }//End of class
}
