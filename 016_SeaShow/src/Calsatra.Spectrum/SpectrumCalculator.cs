/*
 * Builds a direction-by-frequency spectrum grid from each frequency's first and second directional
 * Fourier coefficients and its energy, then can rescale it. The WaveFourierCoefData overload
 * repacks its arrays into lists for the list-based CalculateSpectrum. That method stores its grid
 * in the spectrum field, which Normalize and MultiplyByEnergy then change in place. One of those
 * two therefore needs a prior calculation or Spectrum assignment. Calculate runs the calculation
 * and then normalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathLib;
using Calsatra.DataModels.Pd;

namespace Calsatra.Spectrum {
    public class SpectrumCalculator {

        public double[,] Spectrum {
            get { return spectrum; }
            set { spectrum = value; }
        }

        public SpectrumCalculator(int nDirections) {
            this.nDirections = nDirections;
        }

        public void Calculate(List<FCoef> fcoef, List<double> energy) {
            CalculateSpectrum(fcoef, energy);
            Normalize();
        }

        public double[,] CalculateSpectrum(WaveFourierCoefData fcoef, WaveSpectrumData energy) {

            List<FCoef> fcoefData = new List<FCoef>();
            List<double> energyData = new List<double>();
            // A2, B1, B2 and Energy are read at every index of A1, so each must be at least as
            // long as A1.
            for (int i = 0; i < fcoef.A1.Length; i++) {
                fcoefData.Add(
                       new FCoef {
                           A1 = fcoef.A1[i],
                           A2 = fcoef.A2[i],
                           B1 = fcoef.B1[i],
                           B2 = fcoef.B2[i]
                       });
                energyData.Add(energy.Energy[i]);
            }
            return CalculateSpectrum(fcoefData, energyData);
        }



        public double[,] CalculateSpectrum(List<FCoef> fcoef, List<double> energy) {
            // Any earlier grid is replaced: rows are directions and columns are frequencies.
            spectrum = new double[nDirections, fcoef.Count];


            for (int i = 0; i < fcoef.Count; i++) {
                // With the rotation angle at zero, cos is 1 and sin is 0, so a1 = A1, a2 = B1, b1
                // = A2 and b2 = B2; A becomes A1 + iB1 and B becomes A2 + iB2.
                double a1 = Math.Cos(System.Convert.ToDouble(0)) * fcoef[i].A1 + Math.Sin(System.Convert.ToDouble(0)) * fcoef[i].B1;
                double a2 = -Math.Sin(System.Convert.ToDouble(0)) * fcoef[i].A1 + Math.Cos(System.Convert.ToDouble(0)) * fcoef[i].B1; ;
                double b1 = Math.Cos(System.Convert.ToDouble(0)) * fcoef[i].A2 + Math.Sin(System.Convert.ToDouble(0)) * fcoef[i].B2;
                double b2 = -Math.Sin(System.Convert.ToDouble(0)) * fcoef[i].A2 + Math.Cos(System.Convert.ToDouble(0)) * fcoef[i].B2;

                Complex A = new Complex(a1, a2);
                Complex B = new Complex(b1, b2);


                // a = (A − B·conj(A)) / (1 − |A|²) and b = B − A·a; c = 1 − a·conj(A) − b·conj(B)
                // is the numerator of the density below.
                Complex a = (A - (B * Complex.Conj(A))) / (new Complex(1, 0.0) - Complex.Abs(A) * Complex.Abs(A));
                Complex b = B - (A * a);

                Complex c = new Complex(1, 0) - a * Complex.Conj(A) - b * Complex.Conj(B);

                double d_theta = 2 * Math.PI / nDirections;

                for (int j = 0; j < nDirections; j++) {
                    // Angles step down from π/2: with 4 directions, j = 0..3 gives π/2, 0, −π/2
                    // and −π.
                    double theta = Math.PI / 2 - d_theta * System.Convert.ToDouble(j);
                    Complex e = 1 - a * Complex.Exp(new Complex(0, -theta)) - b * Complex.Exp(new Complex(0, -2.0 * theta));
                    double E = Complex.Abs(e);
                    // The density is c / |1 − a·e^(−iθ) − b·e^(−2iθ)|² / 2π, and its real part
                    // times dθ and the energy gives the cell.
                    Complex Dl = c / (E * E) / (2.0 * Math.PI);
                    spectrum[j, i] = 1.0 * Dl.Re * d_theta * energy[i];

                    // Negative cells are clamped, so a computed grid holds no values below zero.
                    if (spectrum[j, i] < 0) {
                        spectrum[j, i] = 0;
                    }
                }
            }
            return spectrum;
        }

        public double[,] MultiplyByEnergy(List<double> energy) {
            // Row i is scaled by energy[i], so energy needs one entry per direction row; with
            // fewer, null is returned and the grid is left unchanged.
            if (energy.Count < spectrum.GetLength(0)) {
                return null;
            }

            for (int i = 0; i < spectrum.GetLength(0); i++) {
                for (int j = 0; j < spectrum.GetLength(1); j++) {
                    spectrum[i, j] *= energy[i];
                }
            }
            return spectrum;
        }

        /// <summary>
        /// Divides every cell by the largest one so the peak becomes 1; for example, cells 2 and 4
        /// become 0.5 and 1.
        /// </summary>
        public double[,] Normalize() {
            double max = 0.0;
            for (int i = 0; i < spectrum.GetLength(0); i++) {
                for (int j = 0; j < spectrum.GetLength(1); j++) {
                    if (spectrum[i, j] > max) {
                        max = spectrum[i, j];
                    }
                }
            }

            // If no cell is above zero, dividing by 1 leaves the grid as it is instead of dividing
            // by zero.
            if (max == 0.0) {
                max = 1;
            }

            for (int i = 0; i < spectrum.GetLength(0); i++) {
                for (int j = 0; j < spectrum.GetLength(1); j++) {
                    spectrum[i, j] = spectrum[i, j] / max;
                }
            }
            return spectrum;
        }

        private double[,] spectrum;
        private int nDirections;
    }
}
