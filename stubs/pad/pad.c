/*
 * Stand-in for the two USB dance pads, which can't be plugged in here: a library named
 * libusb-1.0.so.0 that exports just the libusb calls the LibUsbDotNet stand-in makes, with
 * libusb's own signatures and error codes. Put its folder on LD_LIBRARY_PATH to use it in
 * place of the real libusb.
 *
 * It emulates player 1's pad (04d8:ea4b) and player 2's (04d8:ea4a). Each pad keeps its state in
 * files named by its product id in hex, in the folder PAD_DIR (default: the current folder):
 *   ea4b.input      its 4-byte input report, as hex bytes of text; no file means nothing pressed
 *   ea4b.eeprom     its 256-byte settings memory, made with the defaults when missing
 *   ea4b.unplugged  while it exists the pad is not plugged in
 *   ea4b.lights     the last light bytes it was sent, as hex
 * Requests are [0x1D, opcode, data...] on endpoint 0x04; each answer [0x0A, opcode, payload...]
 * is queued for endpoint 0x83 until read, as a device's IN endpoint holds it.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define LIBUSB_ERROR_NO_DEVICE -4
#define LIBUSB_ERROR_TIMEOUT -7

#define VENDOR_ID 0x04d8
#define PADS 2
#define EEPROM_SIZE 256
#define MAX_ANSWER 64
#define QUEUE_SIZE 8
#define START_WORD 0x1D
#define OK_WORD 0x0A
#define VERSION "stand-in pad 1.0"

enum { CONFIG_RESET, CONFIG_GET_INFO, CONFIG_SENDTO_BOOTLOADER, CONFIG_EEPROM_READ, CONFIG_EEPROM_WRITE,
       CONFIG_GET_INPUTSTATE, CONFIG_SET_LIGHTS, CONFIG_SET_TO_DEFAULTS };

typedef struct libusb_context { int unused; } libusb_context;
typedef struct libusb_device_handle { int pad; unsigned boot; } libusb_device_handle;

typedef struct {
    unsigned char bytes[MAX_ANSWER];
    int length;
    int restart; /* the pad restarts once this answer has been read */
} answer;

static const uint16_t product_ids[PADS] = { 0xea4b, 0xea4a };
static struct {
    unsigned boot; /* counts restarts: a handle opened before the last one is stale */
    answer queue[QUEUE_SIZE];
    int first, count;
} pads[PADS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static libusb_context the_context;

static void pad_path(char *path, size_t size, int pad, const char *ext)
{
    const char *dir = getenv("PAD_DIR");
    snprintf(path, size, "%s/%04x.%s", dir && *dir ? dir : ".", product_ids[pad], ext);
}

static int unplugged(int pad)
{
    char path[4096];
    pad_path(path, sizeof path, pad, "unplugged");
    return access(path, F_OK) == 0;
}

static int gone(libusb_device_handle *h)
{
    return h == NULL || unplugged(h->pad) || h->boot != pads[h->pad].boot;
}

static void clear_queue(int pad)
{
    pads[pad].first = pads[pad].count = 0;
}

static void write_eeprom(int pad, const unsigned char *eeprom)
{
    char path[4096];
    pad_path(path, sizeof path, pad, "eeprom");
    FILE *f = fopen(path, "wb");
    if (f) {
        fwrite(eeprom, 1, EEPROM_SIZE, f);
        fclose(f);
    }
}

/* Defaults: one offered option of each setting (light behaviour, startup animation, idle
 * animation, idle time in minutes), 0 elsewhere. */
static void default_eeprom(unsigned char *eeprom)
{
    memset(eeprom, 0, EEPROM_SIZE);
    eeprom[2] = 4;
    eeprom[3] = 1;
    eeprom[4] = 1;
    eeprom[5] = 30;
}

static void read_eeprom(int pad, unsigned char *eeprom)
{
    char path[4096];
    pad_path(path, sizeof path, pad, "eeprom");
    FILE *f = fopen(path, "rb");
    size_t n = f ? fread(eeprom, 1, EEPROM_SIZE, f) : 0;
    if (f)
        fclose(f);
    if (n != EEPROM_SIZE) {
        default_eeprom(eeprom);
        write_eeprom(pad, eeprom);
    }
}

/* Appends the input report read from the .input file; no file reads as nothing pressed. */
static int read_input(int pad, unsigned char *out, int room)
{
    char path[4096];
    unsigned value;
    int n = 0;
    pad_path(path, sizeof path, pad, "input");
    FILE *f = fopen(path, "r");
    if (!f) {
        memset(out, 0, 4);
        return 4;
    }
    while (n < room && fscanf(f, "%x", &value) == 1)
        out[n++] = (unsigned char)value;
    fclose(f);
    return n;
}

static void write_lights(int pad, const unsigned char *lights, int length)
{
    char path[4096];
    pad_path(path, sizeof path, pad, "lights");
    FILE *f = fopen(path, "w");
    if (!f)
        return;
    for (int i = 0; i < length; i++)
        fprintf(f, i ? " %02x" : "%02x", lights[i]);
    fputc('\n', f);
    fclose(f);
}

static void unplug(int pad)
{
    char path[4096];
    pad_path(path, sizeof path, pad, "unplugged");
    FILE *f = fopen(path, "w");
    if (f)
        fclose(f);
}

/* Carries out one request and queues its answer, if it has one. Called with the lock held. */
static void handle_request(int pad, const unsigned char *data, int length)
{
    unsigned char eeprom[EEPROM_SIZE];
    answer a = { { OK_WORD, data[1] }, 2, 0 };

    switch (data[1]) {
    case CONFIG_RESET:
        a.restart = 1;
        break;
    case CONFIG_GET_INFO:
        memcpy(a.bytes + 2, VERSION, strlen(VERSION));
        a.length += strlen(VERSION);
        break;
    case CONFIG_SENDTO_BOOTLOADER:
        /* The pad leaves for its bootloader and answers nothing. */
        unplug(pad);
        clear_queue(pad);
        return;
    case CONFIG_EEPROM_READ:
        read_eeprom(pad, eeprom);
        if (length > 2)
            a.bytes[a.length++] = eeprom[data[2]];
        break;
    case CONFIG_EEPROM_WRITE:
        read_eeprom(pad, eeprom);
        if (length > 3) {
            eeprom[data[2]] = data[3];
            write_eeprom(pad, eeprom);
        }
        break;
    case CONFIG_GET_INPUTSTATE:
        a.length += read_input(pad, a.bytes + 2, MAX_ANSWER - 2);
        break;
    case CONFIG_SET_LIGHTS:
        write_lights(pad, data + 2, length - 2);
        break;
    case CONFIG_SET_TO_DEFAULTS:
        default_eeprom(eeprom);
        write_eeprom(pad, eeprom);
        break;
    default:
        return;
    }
    if (pads[pad].count < QUEUE_SIZE)
        pads[pad].queue[(pads[pad].first + pads[pad].count++) % QUEUE_SIZE] = a;
}

int libusb_init(libusb_context **ctx)
{
    if (ctx)
        *ctx = &the_context;
    return 0;
}

void libusb_exit(libusb_context *ctx)
{
    (void)ctx;
}

libusb_device_handle *libusb_open_device_with_vid_pid(libusb_context *ctx, uint16_t vendor_id, uint16_t product_id)
{
    (void)ctx;
    for (int pad = 0; pad < PADS; pad++) {
        if (vendor_id != VENDOR_ID || product_id != product_ids[pad] || unplugged(pad))
            continue;
        libusb_device_handle *h = malloc(sizeof *h);
        if (!h)
            return NULL;
        pthread_mutex_lock(&lock);
        h->pad = pad;
        h->boot = pads[pad].boot;
        pthread_mutex_unlock(&lock);
        return h;
    }
    return NULL;
}

int libusb_set_configuration(libusb_device_handle *h, int configuration)
{
    (void)configuration;
    return gone(h) ? LIBUSB_ERROR_NO_DEVICE : 0;
}

int libusb_claim_interface(libusb_device_handle *h, int interface_number)
{
    (void)interface_number;
    return gone(h) ? LIBUSB_ERROR_NO_DEVICE : 0;
}

void libusb_close(libusb_device_handle *h)
{
    free(h);
}

int libusb_bulk_transfer(libusb_device_handle *h, unsigned char endpoint, unsigned char *data, int length,
                         int *transferred, unsigned int timeout)
{
    answer a;
    int found = 0;

    *transferred = 0;
    pthread_mutex_lock(&lock);
    if (gone(h)) {
        pthread_mutex_unlock(&lock);
        return LIBUSB_ERROR_NO_DEVICE;
    }
    if (!(endpoint & 0x80)) {
        if (length >= 2 && data[0] == START_WORD)
            handle_request(h->pad, data, length);
        pthread_mutex_unlock(&lock);
        *transferred = length;
        return 0;
    }
    if (pads[h->pad].count > 0) {
        a = pads[h->pad].queue[pads[h->pad].first];
        pads[h->pad].first = (pads[h->pad].first + 1) % QUEUE_SIZE;
        pads[h->pad].count--;
        if (a.restart) {
            pads[h->pad].boot++;
            clear_queue(h->pad);
        }
        found = 1;
    }
    pthread_mutex_unlock(&lock);

    if (!found) {
        usleep(timeout * 1000u);
        return LIBUSB_ERROR_TIMEOUT;
    }
    usleep(1000); /* about one USB frame */
    *transferred = a.length < length ? a.length : length;
    memcpy(data, a.bytes, *transferred);
    return 0;
}
