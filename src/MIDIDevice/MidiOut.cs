using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace PianoTouch
{
    /// <summary>
    /// Provides methods to work with MIDI output devices. 
    /// </summary>
    /// <since version="1.0" />
    
    internal class MidiOutput : IDisposable
    {
        /// <summary>
        /// Handle filled in by midiOutOpen through ref; stays zero until Open runs.
        /// </summary>
        int hMidi;

        [DllImport("winmm.dll")]
        private static extern int midiOutOpen(ref int hMidiOut, int uDeviceID, IntPtr dwCallback, Int32 dwInstance, Int32 dwFlags);

        [DllImport("winmm.dll")]
        private static extern int midiOutClose(int hMidiOut);

        [DllImport("winmm.dll")]
        private static extern int midiOutShortMsg(int hMidiOut, uint dwMsg);

        [DllImport("winmm.dll")]
        protected static extern int midiOutReset(int hMidiOut);

        [DllImport("winmm.dll")]
        protected static extern int midiOutGetDevCaps(int uDeviceID, ref MidiOutCaps devcaps, int cbMidiOutCaps);

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int midiOutGetNumDevs();




        /// <summary>
        /// Opens the specified MIDI output device for output. 
        /// </summary>
        /// <param name="deviceid">the identifier of the MIDI output device to open. 
        /// The value should be between 0 and one less than the number of devices returned by the <see cref="Devices"/> property.
        /// </param>
        public void Open(int deviceid)
        {
            //----------------------------------
            //Open communications
            //----------------------------------
            midiOutOpen(ref hMidi, deviceid, IntPtr.Zero, 0, 0);
        }


        /// <summary>
        /// Closes the specified MIDI output device.
        /// </summary>  
        public void Close()
        {
            //----------------------------------
            //Release MIDI Port
            //----------------------------------
            midiOutClose(hMidi);
        }

        /// <summary>
        /// Sends a program change message to the specified MIDI output device.
        /// </summary>
        /// <param name="channel">The MIDI channel that will be used.</param>
        /// <param name="program">The program number</param>        
        public void ProgramChange(int channel, int program)
        {
            // Packs status into the low byte and program into the second byte; channel must be
            // 0–15 or it overflows into the status nibble.
            uint iMsg = (uint)(0xC0 + channel);
            iMsg += ((uint)(256 * program));
            midiOutShortMsg(hMidi, iMsg);
        }

        /// <summary>
        /// Sends a note-on message to the specified MIDI output device.
        /// </summary>
        /// <param name="channel">The MIDI channel that will hold the note.</param>
        /// <param name="note">Note Value</param>
        /// <param name="velocity">Velocity</param>
        public void NoteOn(int channel, int note, int velocity)
        {
            // Short message layout: status|channel, then note × 256, then velocity × 65536.
            // Example: NoteOn(0, 60, 100) gives 0x90 + 0x3C00 + 0x640000 = 0x643C90.
            uint iMsg = 0x90 + (uint)channel;
            iMsg += (uint)(256 * note);
            iMsg += (uint)(65536 * velocity);
            midiOutShortMsg(hMidi, iMsg);
        }

        public void NoteOff(int channel, int note)
        {
            // The third byte stays zero, so the note-off is sent with velocity 0.
            uint iMsg = 0x80 + (uint)channel;
            iMsg += (uint)(256 * note);
            midiOutShortMsg(hMidi, iMsg);
        }
        /// <summary>
        /// Turns all MIDI Channels off.
        /// </summary>
        internal int Reset()
        {
            // Returns the winmm result code, where 0 means success.
            return midiOutReset(hMidi);
        }

      
        internal MidiOutCaps[] Devices
        {

            get
            {
                List<MidiOutCaps> output = new List<MidiOutCaps>();
                // Returns an empty array when no output devices exist.
                int devcount = midiOutGetNumDevs();

                // The loop index is the same device id that Open expects.
                for (int devid = 0; devid < devcount; devid++)
                {
                    MidiOutCaps devcaps = new MidiOutCaps();
                    // The size tells winmm how much of the struct it may fill.
                    midiOutGetDevCaps(devid, ref devcaps, Marshal.SizeOf(typeof(MidiOutCaps)));

                    output.Add(devcaps);
                }
                return output.ToArray();
            }
        }


        /// <summary>
        /// Dispose only closes the handle; it does not reset sounding notes first.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }


        /// <summary>
        /// Field order and sizes must match the native MIDIOUTCAPS layout, since it is filled by
        /// reference.
        /// </summary>
        public struct MidiOutCaps
        {
            public Int16 ManufacturerId;
            public Int16 ProductId;
            public Int32 DriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String ProductName;
            public Int16 Technology;
            public Int16 Voices;
            public Int16 Notes;
            public Int16 ChannelMask;
            public Int32 Support;
        }
    }

    /// <summary>
    /// An exception that is thrown if a MIDI output device error occurs.
    /// </summary>
    /// <since version="1.0" />
    public class MidiException : ApplicationException
    {
        [DllImport("winmm.dll")]
        private static extern int midiOutGetErrorText(int mmrError, System.Text.StringBuilder buffer, int length);
        private System.Text.StringBuilder messageText = new System.Text.StringBuilder(128);

        /// <summary>
        /// Initializes a new instance of the MidiException class with a specified error code.
        /// </summary>
        /// <param name="errCode">MIDI device specific error code</param>
        public MidiException(int errCode)
        {
            // The text is cut to the builder's capacity of 128 characters.
            midiOutGetErrorText(errCode, messageText, messageText.Capacity);
        }


        /// <summary>
        /// Gets a message that describes the occurring error.
        /// </summary> 
        public override string Message
        {
            get
            {
                return messageText.ToString();
            }

        }
    }
}
