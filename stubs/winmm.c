/*
 * winmm stand-in: a plain replacement for the Windows MIDI output layer
 * (winmm.dll) that src/MIDIDevice/MidiOut.cs calls, so that MidiOutput runs
 * on Linux. It is not the real library and makes no sound: it holds two
 * output devices of its own, opens and closes them, and records every short
 * message, reset and close that reaches an open device, for the tests to read.
 * tests/PianoTouch.Tests builds it as winmm.dll.so.
 */
#include <stdio.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_BADERRNUM 9

#define DEVICE_COUNT 2
#define RECORD_SIZE 256

/* the layout of MidiOutput.MidiOutCaps */
typedef struct
{
    short ManufacturerId;
    short ProductId;
    int DriverVersion;
    char ProductName[32];
    short Technology;
    short Voices;
    short Notes;
    short ChannelMask;
    int Support;
} MidiOutCaps;

typedef struct
{
    const char *what;
    int device;
    unsigned int word;
} Record;

static const char *deviceNames[DEVICE_COUNT] = { "Stand-in Synth 1", "Stand-in Synth 2" };
static int isOpen[DEVICE_COUNT];
static Record records[RECORD_SIZE];
static int recordCount;

/* a handle is the device id plus one, so 0 is never an open handle */
static int deviceOf(int hMidiOut)
{
    int device = hMidiOut - 1;
    return device >= 0 && device < DEVICE_COUNT && isOpen[device] ? device : -1;
}

static int recordOn(int hMidiOut, const char *what, unsigned int word)
{
    int device = deviceOf(hMidiOut);
    if (device < 0)
        return MMSYSERR_INVALHANDLE;
    if (recordCount < RECORD_SIZE)
    {
        records[recordCount].what = what;
        records[recordCount].device = device;
        records[recordCount].word = word;
        recordCount++;
    }
    return MMSYSERR_NOERROR;
}

int midiOutGetNumDevs(void)
{
    return DEVICE_COUNT;
}

int midiOutGetDevCaps(int uDeviceID, MidiOutCaps *caps, int size)
{
    MidiOutCaps result;
    if (uDeviceID < 0 || uDeviceID >= DEVICE_COUNT)
        return MMSYSERR_BADDEVICEID;
    memset(&result, 0, sizeof result);
    strncpy(result.ProductName, deviceNames[uDeviceID], sizeof result.ProductName - 1);
    memcpy(caps, &result, (size_t)size < sizeof result ? (size_t)size : sizeof result);
    return MMSYSERR_NOERROR;
}

int midiOutOpen(int *hMidiOut, int uDeviceID, void *callback, int instance, int flags)
{
    if (uDeviceID < 0 || uDeviceID >= DEVICE_COUNT)
        return MMSYSERR_BADDEVICEID;
    isOpen[uDeviceID] = 1;
    *hMidiOut = uDeviceID + 1;
    return MMSYSERR_NOERROR;
}

int midiOutShortMsg(int hMidiOut, unsigned int msg)
{
    return recordOn(hMidiOut, "short", msg);
}

int midiOutReset(int hMidiOut)
{
    return recordOn(hMidiOut, "reset", 0);
}

int midiOutClose(int hMidiOut)
{
    int result = recordOn(hMidiOut, "close", 0);
    if (result == MMSYSERR_NOERROR)
        isOpen[hMidiOut - 1] = 0;
    return result;
}

int midiOutGetErrorText(int mmrError, char *text, int length)
{
    const char *message;
    switch (mmrError)
    {
    case MMSYSERR_NOERROR: message = "No error."; break;
    case MMSYSERR_BADDEVICEID: message = "No MIDI output device has that number."; break;
    case MMSYSERR_INVALHANDLE: message = "That MIDI output handle is not open."; break;
    case MMSYSERR_BADERRNUM: message = "Unknown error number."; break;
    default: return MMSYSERR_BADERRNUM;
    }
    snprintf(text, length, "%s", message);
    return MMSYSERR_NOERROR;
}

/* for the tests: writes what was recorded as "what device word" lines, and clears it */
int winmmStandInTake(char *text, int length)
{
    int i, used = 0, count = recordCount;
    text[0] = '\0';
    for (i = 0; i < recordCount && used < length; i++)
        used += snprintf(text + used, length - used, "%s %d %06X\n",
                         records[i].what, records[i].device, records[i].word);
    recordCount = 0;
    return count;
}
