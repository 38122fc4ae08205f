/*
 * Event argument that carries only the name of an instrument file.
 */
using System;

namespace Calsatra.Driver.Driver.Instrument
{
    public class InstrumentFileEventArgs : EventArgs
    {
        public string Filename { get; private set; }

        public InstrumentFileEventArgs(string filename)
        {
            Filename = filename;
        }
    }
}
