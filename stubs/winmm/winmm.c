/*
 * Stand-in for Windows' winmm.dll waveOut API (the audio device), built as a Linux shared library
 * named winmm.dll so that the plugin's DllImport("winmm.dll") finds it unchanged.
 * No sound is heard: each written buffer is "played" at the opened format's real-time rate on the
 * device's own thread, its bytes are appended to the file named by the WINMM_CAPTURE environment
 * variable (nothing is written while it is unset), and then the header is marked WHDR_DONE.
 * Headers use the 64-bit WAVEHDR layout: data pointer at 0, length at 8, flags at 24.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define WHDR_DONE 1u
#define WHDR_PREPARED 2u
#define WHDR_INQUEUE 0x10u
#define QUEUE_SIZE 64

typedef struct {
	char *lpData;
	uint32_t dwBufferLength, dwBytesRecorded;
	uintptr_t dwUser;
	uint32_t dwFlags, dwLoops;
	void *lpNext;
	uintptr_t reserved;
} WAVEHDR;

typedef struct {
	uint16_t wFormatTag, nChannels;
	uint32_t nSamplesPerSec, nAvgBytesPerSec;
	uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;

typedef struct {
	WAVEFORMATEX format;
	WAVEHDR *queue[QUEUE_SIZE];
	int head, count, running;
	pthread_mutex_t lock;
	pthread_cond_t wake;
	pthread_t thread;
	FILE *capture;
} Device;

static void set_flags(WAVEHDR *h, uint32_t set, uint32_t clear)
{
	uint32_t old = __atomic_load_n(&h->dwFlags, __ATOMIC_SEQ_CST);
	while (!__atomic_compare_exchange_n(&h->dwFlags, &old, (old | set) & ~clear, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST)) {}
}

static void *play(void *arg)
{
	Device *d = arg;
	pthread_mutex_lock(&d->lock);
	while (d->running) {
		if (d->count == 0) {
			pthread_cond_wait(&d->wake, &d->lock);
			continue;
		}
		WAVEHDR *h = d->queue[d->head];
		pthread_mutex_unlock(&d->lock);
		double seconds = (double)h->dwBufferLength / (d->format.nAvgBytesPerSec ? d->format.nAvgBytesPerSec : 1);
		struct timespec ts = { (time_t)seconds, (long)((seconds - (time_t)seconds) * 1e9) };
		nanosleep(&ts, NULL);
		pthread_mutex_lock(&d->lock);
		/* Reset may have handed the buffer back while it played. */
		if (d->count == 0 || d->queue[d->head] != h) continue;
		if (d->capture) {
			fwrite(h->lpData, 1, h->dwBufferLength, d->capture);
			fflush(d->capture);
		}
		d->head = (d->head + 1) % QUEUE_SIZE;
		d->count--;
		set_flags(h, WHDR_DONE, WHDR_INQUEUE);
	}
	pthread_mutex_unlock(&d->lock);
	return NULL;
}

int waveOutOpen(void **phwo, uint32_t device, const WAVEFORMATEX *format, void *callback, void *instance, uint32_t flags)
{
	Device *d = calloc(1, sizeof(Device));
	d->format = *format;
	d->running = 1;
	const char *path = getenv("WINMM_CAPTURE");
	d->capture = path && *path ? fopen(path, "ab") : NULL;
	pthread_mutex_init(&d->lock, NULL);
	pthread_cond_init(&d->wake, NULL);
	pthread_create(&d->thread, NULL, play, d);
	*phwo = d;
	return 0;
}

int waveOutPrepareHeader(void *hwo, WAVEHDR *h, int size)
{
	set_flags(h, WHDR_PREPARED, 0);
	return 0;
}

int waveOutUnprepareHeader(void *hwo, WAVEHDR *h, int size)
{
	set_flags(h, 0, WHDR_PREPARED);
	return 0;
}

int waveOutWrite(void *hwo, WAVEHDR *h, int size)
{
	Device *d = hwo;
	pthread_mutex_lock(&d->lock);
	if (d->count == QUEUE_SIZE) {
		pthread_mutex_unlock(&d->lock);
		return 1;
	}
	set_flags(h, WHDR_INQUEUE, WHDR_DONE);
	d->queue[(d->head + d->count) % QUEUE_SIZE] = h;
	d->count++;
	pthread_cond_signal(&d->wake);
	pthread_mutex_unlock(&d->lock);
	return 0;
}

int waveOutReset(void *hwo)
{
	Device *d = hwo;
	pthread_mutex_lock(&d->lock);
	for (; d->count > 0; d->count--, d->head = (d->head + 1) % QUEUE_SIZE)
		set_flags(d->queue[d->head], WHDR_DONE, WHDR_INQUEUE);
	pthread_mutex_unlock(&d->lock);
	return 0;
}

int waveOutClose(void *hwo)
{
	Device *d = hwo;
	waveOutReset(d);
	pthread_mutex_lock(&d->lock);
	d->running = 0;
	pthread_cond_signal(&d->wake);
	pthread_mutex_unlock(&d->lock);
	pthread_join(d->thread, NULL);
	if (d->capture) fclose(d->capture);
	free(d);
	return 0;
}
