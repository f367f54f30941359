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
        public override string ToString()
        {
            return this.devicename;
        }
    }

    public struct NoteEvent
    {
        public int Note;
        public int Velocity;
        public bool IsDown;

        public NoteEvent(int notevalue, int velocity, bool isNoteOn)
        {
            this.Note = notevalue;
            this.Velocity = velocity;
            this.IsDown = isNoteOn;
        }
    }
}
