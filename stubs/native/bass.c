/* Stand-in of the native BASS audio library: streams are handle numbers, nothing is played; calls succeed (1 = TRUE),
   except a stream URL on the loopback (the server replacement) that does not answer 200, which gives no handle (0). */
#include <arpa/inet.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>
static int next_handle;

static int opens(const char *url)
{
	char path[1024] = "/", reply[16] = "";
	int port = 80, s, n;
	struct sockaddr_in a = { .sin_family = AF_INET, .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
	if (sscanf(url, "http://127.0.0.1:%d%1023s", &port, path) < 1 && sscanf(url, "http://localhost:%d%1023s", &port, path) < 1) return 1;
	a.sin_port = htons(port);
	if ((s = socket(AF_INET, SOCK_STREAM, 0)) < 0) return 0;
	if (connect(s, (struct sockaddr *)&a, sizeof a) == 0) {
		dprintf(s, "GET %s HTTP/1.0\r\n\r\n", path);
		n = read(s, reply, sizeof reply - 1);
		if (n > 0) reply[n] = 0;
	}
	close(s);
	return strncmp(reply + 8, " 200", 4) == 0;
}

int BASS_Init(int device, int freq, int flags, void *win, void *clsid) { return 1; }
int BASS_SetConfig(int option, int value) { return 1; }
int BASS_StreamCreateURL(const char *url, int offset, int flags, void *proc, void *user) { return opens(url) ? ++next_handle : 0; }
int BASS_ChannelPlay(int handle, int restart) { return 1; }
int BASS_ChannelStop(int handle) { return 1; }
int BASS_ChannelSetAttribute(int handle, int attrib, float value) { return 1; }
int BASS_SetDevice(int device) { return 1; }
int BASS_SetVolume(float volume) { return 1; }
int BASS_StreamFree(int handle) { return 1; }
int BASS_Free(void) { return 1; }
