/*
 * Runs MidiOutput through the call sequences the window uses and checks the lines winmm.dll logs
 * for each call. xUnit builds a fresh instance for every test, and its constructor drains the log
 * first, so each assertion sees only that test's calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace PianoTouch
{
    /// <summary>
    /// MidiOutput called as Window1 calls it, on the winmm stand-in (stubs/winmm.c).
    /// </summary>
    public class MidiOutputTests
    {
        [DllImport("winmm.dll")]
        private static extern int winmmStandInTake(StringBuilder text, int length);

        private MidiOutput midiout = new MidiOutput();

        /// <summary>
        /// Discards log lines left by earlier tests.
        /// </summary>
        public MidiOutputTests()
        {
            Taken();
        }

        private static string[] Taken()
        {
            var text = new StringBuilder(4096);
            winmmStandInTake(text, text.Capacity);
            // The log is one call per line, and RemoveEmptyEntries drops the trailing blank line,
            // so an empty log gives an empty array.
            return text.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void StartListsThePortsAndOpensAndResetsDeviceZero()
        {
            var names = Array.ConvertAll(midiout.Devices, item => item.ProductName);
            Assert.Equal(new[] { "Stand-in Synth 1", "Stand-in Synth 2" }, names);

            midiout.Open(0);
            midiout.Reset();
            midiout.Close();
            Assert.Equal(new[] { "reset 0 000000", "close 0 000000" }, Taken());
        }

        [Fact]
        public void KeyB0SendsNoteOnAndNoteOffForNote47()
        {
            // The first field of "-13,0" is -13, so the key sounds note 60 - 13 = 47 (0x2F).
            int note = int.Parse("-13,0".Split(',')[0]);
            midiout.Open(0);
            midiout.NoteOn(0, 60 + note, 127);
            midiout.NoteOff(0, 60 + note);
            midiout.Close();
            // A short message packs the status into the low byte. Note-on is 0x90 on channel 0,
            // then note 0x2F, then velocity 127 (0x7F), giving 7F2F90. Note-off uses 0x80 with
            // velocity 0.
            Assert.Equal(new[] { "short 0 7F2F90", "short 0 002F80", "close 0 000000" }, Taken());
        }

        [Fact]
        public void ViolinIsProgramChange40()
        {
            midiout.Open(0);
            midiout.ProgramChange(0, 40);
            midiout.Close();
            // Program 40 is 0x28 after status 0xC0, giving 0028C0.
            Assert.Equal(new[] { "short 0 0028C0", "close 0 000000" }, Taken());
        }

        [Fact]
        public void ChoosingPortOneClosesDeviceZeroAndExitClosesPortOne()
        {
            midiout.Open(0);
            midiout.Close();
            midiout.Open(1);
            midiout.ProgramChange(0, 0);
            midiout.Close();
            Assert.Equal(new[] { "close 0 000000", "short 1 0000C0", "close 1 000000" }, Taken());
        }

        [Fact]
        public void MidiExceptionGivesTheDeviceLayersText()
        {
            Assert.Equal("No MIDI output device has that number.", new MidiException(2).Message);
        }
    }
}
