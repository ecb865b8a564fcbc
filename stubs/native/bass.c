/* Stand-in of the native BASS audio library: streams are handle numbers, nothing is played; calls succeed (1 = TRUE). */
static int next_handle;

int BASS_Init(int device, int freq, int flags, void *win, void *clsid) { return 1; }
int BASS_SetConfig(int option, int value) { return 1; }
int BASS_StreamCreateURL(const char *url, int offset, int flags, void *proc, void *user) { return ++next_handle; }
int BASS_ChannelPlay(int handle, int restart) { return 1; }
int BASS_ChannelStop(int handle) { return 1; }
int BASS_ChannelSetAttribute(int handle, int attrib, float value) { return 1; }
int BASS_SetDevice(int device) { return 1; }
int BASS_SetVolume(float volume) { return 1; }
int BASS_StreamFree(int handle) { return 1; }
int BASS_Free(void) { return 1; }
