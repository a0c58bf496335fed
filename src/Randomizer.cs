using System;
using System.Linq;
using AdvanceMath;


namespace TE
{
    // http://www.csharpskolan.se/artiklar/2007/01/10/Hur-genererar-man-Gausskurveslumpade-tal/
    /// <summary>
    /// Class for generating random numbers and selecting random element from array.
    /// </summary>
    public class Randomizer : Random
    {
        private Random random;

        private readonly float radCircle = (float)(System.Math.PI * 2);

        /// <summary>
        /// Constructs a new Randomizer.
        /// </summary>
        public Randomizer()
        {
            this.random = new Random();
        }

        public Randomizer(int seed)
            : base(seed)
        {
            this.random = new Random(seed);
        }

        /// <summary>
        /// Returns a positive random float value between zero and one.
        /// </summary>
        /// <returns>a number between 0.0 and 1.0 </returns>
        public float Float()
        {
            return (float)random.NextDouble();
        }

        /// <summary>
        /// Returns a positive random float value in the specified range
        /// </summary>
        /// <param name="max">max value</param>
        /// <returns>a number between 0 (inclusive) and max(inclusive)</returns>
        public float Float(float max)
        {
            return (float)random.NextDouble() * max;
        }


        /// <summary>
        /// Returns a positive random float value in the specified range
        /// </summary>
        /// <param name="min">min value</param>
        /// <param name="max">max value</param>
        /// <returns>a number between min(inclusive) and max(inclusive)</returns>
        public float Float(float min, float max)
        {
            return (float)random.NextDouble() * (max - min) + min;
        }



        /// <summary>
        /// Gives a standard random float. The further middleValue is from maxDeviation
        /// the less until get a result near middleValue.
        /// </summary>
        /// <param name="middleValue">the middle value around deviates</param>
        /// <param name="maxDeviation">the max deviation, calculated from the middleValue</param>
        /// <returns>a value near middleValue deviated by maxDeviation</returns>
        public float GaussianFloat(float middleValue, float maxDeviation)
        {
            double u1 = random.NextDouble();
            double u2 = random.NextDouble();
            var a = Math.Sqrt(-2.0 * Math.Log(u1));
            var b = Math.Sin(System.Math.PI * 2 * u2) * 0.5;
            double randNormal = a * b;
            return (float)(middleValue + maxDeviation * randNormal);
        }

        /// <summary>
        /// Returns a positive or negative sign randomly.
        /// </summary>
        /// <returns>-1 for negative sign, 1 for positive sign</returns>
        public int Sign()
        {
            return Bool() ? 1 : -1;
        }


        /// <summary>
        /// Return a positive or negative sign.
        /// </summary>
        /// <param name="positivePropability">the propability for a positive sign</param>
        /// <returns>-1 for negative sign, 1 for positive sign</returns>
        public int Sign(float positivePropability)
        {
            return Bool(positivePropability) ? 1 : -1;
        }


        /// <summary>
        /// Returns a random float value between -1 and 1.
        /// <para> Is equal to Float(-1 , 1); </para>
        /// </summary>
        /// <returns>a random float value between -1 and 1</returns>
        public float FloatNormalized()
        {
            double r = random.NextDouble();
            return (float)(r * 2.0 - 1.0);
        }


        /// <summary>
        /// Returns a random degree angle from 0 to 360.
        /// </summary>
        /// <returns>a random degree angle from 0.0 to 360.0</returns>
        public float DegreeAngle()
        {
            return Float(360);
        }

        /// <summary>
        /// Returns a random radian angle from 0 to 2*Pi.
        /// </summary>
        /// <returns>a random radian angle from 0.0 to 2*Pi</returns>
        public float RadianAngle()
        {
            return Float(radCircle);
        }

        /// <summary>
        /// Generates a completely random RGBA color.
        /// </summary>
        /// <returns>a random color</returns>
        public ColorF ColorF()
        {
            return new ColorF(Float(), Float(), Float(), Float());
        }

        /// <summary>
        /// Returns a random 2D vector.
        /// </summary>
        /// <param name="min">the min value for x and y components</param>
        /// <param name="max">the max value for x and y components</param>
        /// <returns>a random 2D vector</returns>
        public Vector2D Vector2D(float min, float max)
        {
            return new Vector2D(Float(min, max), Float(min, max));
        }

        /// <summary>
        /// Returns a random 2D vector.
        /// </summary>
        /// <param name="min">the min value for x and y components</param>
        /// <param name="max">the max value for x and y components</param>
        /// <returns>a random 2D vector</returns>
        public Vector2D Vector2DSameXY(float min, float max)
        {
            float rand = Float(min, max);
            return new Vector2D(rand,rand);
        }

        /// <summary>
        /// Returns a random 2D vector.
        /// </summary>
        /// <param name="Xmin">the min value for the x component</param>
        /// <param name="Xmax">the max value for the x component</param>
        /// <param name="Ymin">the min value for the y component</param>
        /// <param name="Ymax">the max value for the y component</param>
        /// <returns>a random 2D vector</returns>
        public Vector2D Vector2D(float Xmin, float Xmax, float Ymin, float Ymax)
        {
            return new Vector2D(Float(Xmin, Xmax), Float(Ymin, Ymax));
        }

        /// <summary>
        /// Returns a random 3D vector.
        /// </summary>
        /// <param name="min">the min value for all components</param>
        /// <param name="max">the max value for all components</param>
        /// <returns>a random 3D vector</returns>
        public Vector3D Vector3D(float min, float max)
        {
            return new Vector3D(Float(min, max), Float(min, max), Float(min, max));
        }

        /// <summary>
        /// Returns a random 3D vector.
        /// </summary>
        /// <param name="Xmin">the min value for the x component</param>
        /// <param name="Xmax">the max value for the x component</param>
        /// <param name="Ymin">the min value for the y component</param>
        /// <param name="Ymax">the max value for the y component</param>
        /// <param name="Zmin">the min value for the z component</param>
        /// <param name="Zmax">the max value for the z component</param>
        /// <returns>a random 3D vector</returns>
        public Vector3D Vector3D(float Xmin, float Xmax, float Ymin, float Ymax, float Zmin, float Zmax)
        {
            return new Vector3D(Float(Xmin, Xmax), Float(Ymin, Ymax), Float(Zmin, Zmax));
        }



        /// <summary>
        /// Randomizes a point that is inside the bounds given.
        /// </summary>
        /// <param name="bounds">the boundaries</param>
        /// <returns>a random point inside bounds</returns>
        public Vector2D PointInsideBounds(Bounds bounds)
        {
            return Vector2D(bounds.Left, bounds.Right, bounds.Top, bounds.Bottom);
        }


        /// Generates true with the given propability. <br>
        /// truePropability 1 is always true. <br>
        /// truePropability 0 is always false.
        /// <para>A call for Bool() is actually equal to Bool(0.5).</para>
        public bool Bool(float truePropability)
        {
            return random.NextDouble() < (double)truePropability;
        }

        /// Generates a random true or false. <br>
        /// <para> This is equal to Bool(0.5). </para>
        public bool Bool()
        {
            return random.NextDouble() > 0.5;
        }
    }
}
