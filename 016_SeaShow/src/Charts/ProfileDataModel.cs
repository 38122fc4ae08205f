/*
 * Holds one profile sample at one cell: time, distance, speed components and horizontal speed,
 * direction in degrees, and mean and per-beam amplitudes, with no behaviour of its own.
 */
namespace Calsatra.SeaShow.GUI.Charts {
    public class ProfileDataModel {

        public System.DateTime Time { get; set; }
        public double Distance { get; set; }
        public double Speed { get; set; }
        public double SpeedEast { get; set; }
        public double SpeedNorth { get; set; }
        public double SpeedUp { get; set; }
        public double Direction { get; set; }
        public double Amplitude { get; set; }
        public double Amplitude1 { get; set; }
        public double Amplitude2 { get; set; }
        public double Amplitude3 { get; set; }

    }
}
