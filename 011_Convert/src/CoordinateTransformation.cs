using System;
using System.Linq;
using MatrixLibrary;

namespace Calsatra.Convert {
    public class CoordinateTransformation {
        public static readonly Matrix FourBeamsToXYTrans;
        public static readonly Matrix XYTo4BeamsTrans;

        static CoordinateTransformation() {
            // Get4BeamsToXYTrans builds its own forward matrix, so the two fields are separate
            // instances and their order here does not matter.
            FourBeamsToXYTrans = Get4BeamsToXYTrans();
            XYTo4BeamsTrans = GetXYTo4BeamsTrans();
        }

        /// <summary>
        /// Transform data in new coordinates with the received matrix.
        /// </summary>
        /// <param name="oldData">Data to transform.</param>
        /// <param name="trans">Transformation matrix.</param>
        /// <returns>Data tranformed in new coordinates.</returns>
        public static double[] TransformToDataInNewCoordinate(double[] oldData, Matrix trans) {
            double[,] vector = Matrix.OneD_2_TwoD(oldData);
            Matrix m = new Matrix(vector);
            // trans is the left operand, so its column count must match the size of the matrix
            // built from oldData.
            Matrix transformed = trans * m;
            return Matrix.TwoD_2_OneD(transformed.toArray);
        }

        /// <summary>
        /// Transform an array using the received transformation matrix.
        /// </summary>
        /// <param name="data">Data to transform.</param>
        /// <param name="trans">Transformation matrix.</param>
        /// <returns>Tranformed data.</returns>
        public static double[,] TransformArray(double[,] data, Matrix trans) {
            // The operand order is data then trans, the reverse of trans * m in
            // TransformToDataInNewCoordinate. Products are not commutative, so the same trans
            // gives different results in the two methods.
            return Matrix.Multiply(new Matrix(data), trans).toArray;
        }

        /// <summary>
        /// Calculate heading matrix for coordinate tranformation for the given heading.
        /// </summary>
        /// <param name="heading">Heading to return tranformation for.</param>
        /// <returns>Transformation matrix for the given heading.</returns>
        public static Matrix GetHeadingMatrix(double heading) {
            // Heading is shifted by 90 degrees before conversion. Heading 90 gives rad 0 and the
            // identity; heading 0 gives -π/2, so cos is 0 and sin is -1.
            double rad = Math.PI * (heading - 90) / 180;
            double cosin = Math.Cos(rad);
            double sin = Math.Sin(rad);

            // Rotates about the third axis only; the third row and column stay identity, so the
            // third component passes through unchanged.
            Matrix trans = new Matrix(3, 3);
            trans[0, 0] = cosin;
            trans[0, 1] = sin;
            trans[0, 2] = 0;

            trans[1, 0] = -sin;
            trans[1, 1] = cosin;
            trans[1, 2] = 0;

            trans[2, 0] = 0;
            trans[2, 1] = 0;
            trans[2, 2] = 1;
            return trans;
        }

        /// <summary>
        /// This function creates the tilt matrix which is used together with the heading matrix to construct the 
        /// transformation matrices from ENU to XYZ and from XYZ to ENU.
        /// </summary>
        /// <param name="pitch">Pitch in degrees.</param>
        /// <param name="roll">Roll in degrees.</param>
        /// <returns>Array double[3][3], tilt matrix.</returns>
        public static Matrix GetTiltMatrix(double pitch, double roll) {
            // Degrees to radians. Pitch 0 and roll 0 give the identity matrix.
            double pitchRad = Math.PI * pitch / 180;
            double rollRad = Math.PI * roll / 180;
            double cp = Math.Cos(pitchRad);
            double sp = Math.Sin(pitchRad);
            double cr = Math.Cos(rollRad);
            double sr = Math.Sin(rollRad);
            Matrix trans = new Matrix(3, 3);
            trans[0, 0] = cp;
            trans[0, 1] = -sp * sr;
            trans[0, 2] = -cr * sp;
            trans[1, 0] = 0;
            trans[1, 1] = cr;
            trans[1, 2] = -sr;
            trans[2, 0] = sp;
            trans[2, 1] = sr * cp;
            trans[2, 2] = cp * cr;
            return trans;
        }

        /// <summary>
        /// Prepare a matrix for tranformation form ENU to XYZ.
        /// </summary>
        /// <param name="pitch">Pitch.</param>
        /// <param name="roll">Roll.</param>
        /// <param name="heading">Heading.</param>
        /// <param name="oritationDown">True if the orientation is pointing downwards.</param>
        /// <returns>Matrix for tranformation form ENU to XYZ.</returns>
        public static Matrix ENUToXYZMatrix(double pitch, double roll, double heading, bool oritationDown) {
            // Matrix multiplication not commutative !
            Matrix trans = CoordinateTransformation.GetTiltMatrix(pitch, roll) * CoordinateTransformation.GetHeadingMatrix(heading);
            // The product is tilt times heading, so for a column vector the heading rotation is
            // applied first.
            if (oritationDown) {
                trans = ReverseYZAlongX(trans);
            }
            // Flipping before inverting makes the result the exact inverse of XYZToENUMatrix for
            // the same arguments.
            trans = Matrix.Inverse(trans);
            return trans;
        }

        /// <summary>
        /// Prepare a matrix for tranformation form XYZ to ENU.
        /// </summary>
        /// <param name="pitch">Pitch.</param>
        /// <param name="roll">Roll.</param>
        /// <param name="heading">Heading.</param>
        /// <param name="oritationDown">True if the orientation is pointing downwards.</param>
        /// <returns>Matrix for tranformation form XYZ to ENU.</returns>
        public static Matrix XYZToENUMatrix(double pitch, double roll, double heading, bool oritationDown) {
            // Matrix multiplication not commutative !
            Matrix trans = CoordinateTransformation.GetTiltMatrix(pitch, roll) * CoordinateTransformation.GetHeadingMatrix(heading);
            if (oritationDown) {
                trans = ReverseYZAlongX(trans);
            }
            return trans;
        }

        /// <summary>
        /// Negates the second and third columns in place and returns the same instance, which is a
        /// right multiplication by diag(1, -1, -1). Callers pass a product made just before, so no
        /// shared matrix is altered.
        /// </summary>
        private static Matrix ReverseYZAlongX(Matrix trans) {
            trans[0, 0] = trans[0, 0];
            trans[0, 1] = -trans[0, 1];
            trans[0, 2] = -trans[0, 2];

            trans[1, 0] = trans[1, 0];
            trans[1, 1] = -trans[1, 1];
            trans[1, 2] = -trans[1, 2];

            trans[2, 0] = trans[2, 0];
            trans[2, 1] = -trans[2, 1];
            trans[2, 2] = -trans[2, 2];
            return trans;
        }

        /// <summary>
        /// Builds a 4x4 block-diagonal matrix: rows 0 and 1 use only inputs 0 and 1, and rows 2 and
        /// 3 use only inputs 2 and 3. With the ±25 and 5 degree angles, row 0 is about
        /// (0.9962·0.9063, 0.9962·-0.4226) = (0.9029, -0.4210), and row 2 is about (0.7071·0.9063,
        /// 0.7071·-0.4226) = (0.6409, -0.2988).
        /// </summary>
        private static Matrix GetXYTo4BeamsTrans() {
            double Theta = +5 * (Math.PI / 180d);
            double Phix1 = -25 * (Math.PI / 180d);
            double CSPhix1 = Math.Cos(Phix1);
            double SNPhix1 = Math.Sin(Phix1);
            double Phix2 = +25 * (Math.PI / 180d);
            double CSPhix2 = Math.Cos(Phix2);
            double SNPhix2 = Math.Sin(Phix2);

            // Cos is even, so negating Theta does not change this value.
            double CSTheta = Math.Cos(-Theta);

            Matrix trans = new Matrix(4, 4);
            trans[0, 0] = CSTheta * CSPhix1;
            trans[0, 1] = CSTheta * SNPhix1;
            trans[0, 2] = 0;
            trans[0, 3] = 0;

            trans[1, 0] = CSTheta * CSPhix2;
            trans[1, 1] = CSTheta * SNPhix2;
            trans[1, 2] = 0;
            trans[1, 3] = 0;

            trans[2, 0] = 0;
            trans[2, 1] = 0;
            trans[2, 2] = Math.Cos(-Math.PI / 4) * CSPhix1;
            trans[2, 3] = Math.Cos(-Math.PI / 4) * SNPhix1;

            trans[3, 0] = 0;
            trans[3, 1] = 0;
            trans[3, 2] = Math.Cos(-Math.PI / 4) * CSPhix2;
            trans[3, 3] = Math.Cos(-Math.PI / 4) * SNPhix2;
            return trans;
        }

        private static Matrix Get4BeamsToXYTrans() {
            // The inverse exists because each 2x2 block has a nonzero determinant. For the upper
            // block it is cos²(5°)·sin(50°), about 0.9924·0.7660 = 0.760.
            return Matrix.Inverse(GetXYTo4BeamsTrans());
        }
    }
}
