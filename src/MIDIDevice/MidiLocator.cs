/*
 * Defines two small value holders: a device entry pairing an index with a display name, and a note
 * event recording note, time and press state.
 */
namespace PianoTouch
{
    class DeviceItem
    {
        int deviceindex;
        string devicename;

        public DeviceItem(int deviceindex, string devicename)
        {
            this.devicename = devicename;
            this.deviceindex = deviceindex;
        }
        /// <summary>
        /// Text display of an item shows only its name.
        /// </summary>
        public override string ToString()
        {
            return this.devicename;
        }
    }

    public struct NoteEvent
    {
        public int Note;
        public int Time;
        public bool IsDown;

        public NoteEvent(int notevalue, int time, bool isNoteOn)
        {
            this.Note = notevalue;
            this.Time = time;
            this.IsDown = isNoteOn;
        }
    }
}
