/* Stand-in of the native spatial-audio plugin audioplugin_vr_hoa_unity: plain values, no processing; the licence call always refuses. */
static int initialized, next_source;

int is_initialized(void) { return initialized; }
int initialize(int sample_rate, int buffer_size) { initialized = 1; return 0; }

int create_listener(void) { return 0; }
int delete_listener(void) { return 0; }
int set_listener_hrtf(const unsigned char *data, int length) { return 0; }
int reset_listener_hrtf(void) { return 0; }
int set_listener_hoa_order(int order) { return 0; }
int set_listener_output_gain(float gain) { return 0; }
int set_listener_reverb_mode(int mode) { return 0; }
int set_listener_reflections_mode(int mode) { return 0; }
int set_listener_position(float x, float y, float z) { return 0; }
int set_listener_orientation(float x, float y, float z, float w) { return 0; }
int set_listener_license(const unsigned char *data, int length) { return -1; }
int process_listener(float *buffer, int length, int channels) { return 0; }

int create_source(void) { return ++next_source; }
int delete_source(int source_id) { return 0; }
int set_source_binaural_direct_flag(int source_id, int flag) { return 0; }
int set_source_position(int source_id, float x, float y, float z) { return 0; }
