namespace TE
{
    public class LowPassCalculator
    {
        private float[] arPos = new float[10];
        private float value;
        private float oldDeltaT = 0;
        private float invDeltaT;

        public LowPassCalculator(int asd)
        {

        }
        public void AddValue(float newPos, float deltaT)
        {
            invDeltaT = 1.0f / deltaT;
            if (oldDeltaT == 0)
            {
                oldDeltaT = deltaT;
                invDeltaT = 1.0f / deltaT;
                for (int i = 0; i < 10; i++)
                    arPos[i] = newPos;
            }

            arPos[9] = arPos[8];
            arPos[8] = arPos[7];
            arPos[7] = arPos[6];
            arPos[6] = arPos[5];
            arPos[5] = arPos[4];
            arPos[4] = arPos[3];
            arPos[3] = arPos[2];
            arPos[2] = arPos[1];
            arPos[1] = arPos[0];
            arPos[0] = newPos;
            value = (float)((0.259090909090909090909090909091 * arPos[0]) +
                           (0.110606060606060606060606060606 * arPos[1]) -
                           (0.003787878787878787878787878788 * arPos[2]) -
                           (0.084090909090909090909090909091 * arPos[3]) -
                           (0.130303030303030303030303030303 * arPos[4]) -
                           (0.142424242424242424242424242424 * arPos[5]) -
                           (0.120454545454545454545454545455 * arPos[6]) -
                           (0.064393939393939393939393939394 * arPos[7]) +
                           (0.025757575757575757575757575758 * arPos[8]) +
                           (0.150000000000000000000000000000 * arPos[9]));

        }

        public float Average
        {
            get
            {
                return value;
            }
        }

    }
}
