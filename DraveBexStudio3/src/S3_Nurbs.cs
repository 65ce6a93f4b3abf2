/*
 * Evaluates a point on a B-spline curve from control points controlPts and knot vector t. C sums
 * each control point times its basis value and divides by the sum of those values; for degree 3 it
 * uses the unrolled N_i_k_fast, otherwise the recursive N_i_k. controlPts, t and degree must be
 * set before C is called; the fields start null and 0.
 */
using System.Collections.Generic;

namespace DraveBex.Studio3
{
    public class S3_Nurbs
    {
        private List<S3_Vertex> controlPts = null;
        private List<float> t = null;
        private int degree = 0;
        public S3_Nurbs()
        { }

        public S3_Nurbs(List<S3_Vertex> controlpts, List<float> knot, int degree)
        {

        }
        /// <summary>
        /// Cox–de Boor recursion: degree 0 is 1 on the half-open span [t[i], t[i+1]) and 0
        /// elsewhere; higher degrees blend two degree k-1 values, and a zero-width span skips its
        /// term, so 0/0 counts as 0. Reads up to t[i+k+1]. E.g. t = [0,1,2], i = 0, k = 1, u = 0.5:
        /// N_0,0 = 1 and N_1,0 = 0, so the result is 0.5·1/1 + 1.5·0/1 = 0.5.
        /// </summary>
        public float N_i_k(int i, int k, float u)
        {
            if (k == 0)
            {
                if ((t[i] <= u) && u < t[i + 1])
                    return 1;
                else
                    return 0;
            }
            else
            {
                float value = 0;
                float temp = (t[i + k] - t[i]);
                if (temp != 0)
                {
                    value += (u - t[i]) * N_i_k(i, k - 1, u) / temp;
                }

                temp = (t[i + k + 1] - t[i + 1]);
                if (temp != 0)
                {
                    value += (t[i + k + 1] - u) * N_i_k(i + 1, k - 1, u) / temp;
                }

                return value;
            }
        }

        /// <summary>
        /// The k = 3 recursion written out in full, reading t[i] to t[i+4]; its degree-0 tests use
        /// closed spans [t[j], t[j+1]]. For t = [0,1,2,3,4], i = 0, u = 1.5 the two halves give
        /// 0.375 + 0.1042 ≈ 0.479.
        /// </summary>
        public float N_i_k_fast(int i, float u)
        {

            float value = 0;
            float temp3 = t[i + 3] - t[i];
            if (temp3 != 0)
            {
                float value3 = 0;
                float temp2 = (t[i + 2] - t[i]);
                if (temp2 != 0)
                {
                    float value2 = 0;
                    float temp = (t[i + 1] - t[i]);
                    if ((temp != 0) && (t[i] <= u) && (u <= t[i + 1]))
                    {
                        value2 += (u - t[i]) / temp;
                    }
                    temp = (t[i + 2] - t[i + 1]);
                    if ((temp != 0) && (t[i + 1] <= u) && (u <= t[i + 2]))
                    {
                        value2 += (t[i + 2] - u) / temp;
                    }
                    value3 += (u - t[i]) * value2 / temp2;
                }

                temp2 = (t[i + 3] - t[i + 1]);
                if (temp2 != 0)
                {
                    float value2 = 0;
                    float temp = (t[i + 2] - t[i + 1]);
                    if ((temp != 0) && (t[i + 1] <= u) && (u <= t[i + 2]))
                    {
                        value2 += (u - t[i + 1]) / temp;
                    }
                    temp = (t[i + 3] - t[i + 2]);
                    if ((temp != 0) && (t[i + 2] <= u) && (u <= t[i + 3]))
                    {
                        value2 += (t[i + 3] - u) / temp;
                    }
                    value3 += (t[i + 3] - u) * value2 / temp2;
                }
                value += (u - t[i]) * value3 / temp3;
            }

            temp3 = (t[i + 4] - t[i + 1]);
            if (temp3 != 0)
            {
                float value3 = 0;
                float temp2 = (t[i + 3] - t[i + 1]);
                if (temp2 != 0)
                {
                    float value2 = 0;
                    float temp = (t[i + 2] - t[i + 1]);
                    if ((temp != 0) && (t[i + 1] <= u) && (u <= t[i + 2]))
                    {
                        value2 += (u - t[i + 1]) / temp;
                    }
                    temp = (t[i + 3] - t[i + 2]);
                    if ((temp != 0) && (t[i + 2] <= u) && (u <= t[i + 3]))
                    {
                        value2 += (t[i + 3] - u) / temp;
                    }
                    value3 += (u - t[i + 1]) * value2 / temp2;
                }

                temp2 = (t[i + 4] - t[i + 2]);
                if (temp2 != 0)
                {
                    float value2 = 0;
                    float temp = (t[i + 3] - t[i + 2]);
                    if ((temp != 0) && (t[i + 2] <= u) && (u <= t[i + 3]))
                    {
                        value2 += (u - t[i + 2]) / temp;
                    }
                    temp = (t[i + 4] - t[i + 3]);
                    if ((temp != 0) && (t[i + 3] <= u) && (u <= t[i + 4]))
                    {
                        value2 += (t[i + 4] - u) / temp;
                    }
                    value3 += (t[i + 4] - u) * value2 / temp2;
                }
                value += (t[i + 4] - u) * value3 / temp3;
            }
            return value;
        }



        public S3_Vertex C(float u)
        {
            S3_Vertex pos = new S3_Vertex(0, 0);
            float totalweight = 0;
            if (degree == 3)
            {
                // i runs to controlPts.Count - 1 and each basis reads up to t[i+degree+1], so t
                // needs at least controlPts.Count + degree + 1 entries.
                for (int i = 0; i < controlPts.Count; i++)
                {
                    float w = N_i_k_fast(i, u);
                    pos = pos + w * controlPts[i];
                    totalweight += w;
                }
            }
            else
            {
                for (int i = 0; i < controlPts.Count; i++)
                {
                    float w = N_i_k(i, degree, u);
                    pos = pos + w * controlPts[i];
                    totalweight += w;
                }
            }
            // Dividing by the weight sum normalises the result; where no basis value is nonzero,
            // totalweight is 0 and 1/totalweight is positive infinity.
            pos = (1 / totalweight) * pos;
            return pos;
        }
    }
}
