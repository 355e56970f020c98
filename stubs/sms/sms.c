/*
 * Stand-in for the vendor's GSM-modem driver sms.dll (not the vendor's code).
 * The real sms.dll drives a GSM modem on a serial port; this library only keeps the modem's
 * message store in process memory, with the seven exports Garberex.DataComm.SMS's SMSCom declares.
 * Build: cc -shared -fPIC -o libsms.so sms.c   (mono maps DllImport("sms.dll") to libsms.so).
 * Every call returns 1 on success and 0 on failure.
 * - The modem sits on COM port 1 (env SMS_STANDIN_PORT changes it); Sms_Connection on any other
 *   port fails (0): the modem can't be reached.
 * - Its own number is 10000 (env SMS_STANDIN_NUMBER); a message sent to it comes back as Unread.
 * - Sent messages are stored as Send (3); a send to a number that is not digits (optional leading +)
 *   or a text over 140 characters fails and is kept as Outgoing (2, unsent).
 * - Sms_Receive("0".."4") returns one line per message, "index|type|number|text"; reading Unread
 *   marks those messages Read (1). Sms_Delete takes indexes separated by "," or "，".
 * - Out strings are malloc'ed; the marshaller frees them.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct Msg { unsigned index; int type; char *number, *text; struct Msg *next; } Msg;
static Msg *store;
static unsigned next_index = 1;
static int connected;

static const char *env_or(const char *name, const char *fallback)
{
	const char *v = getenv(name);
	return v && *v ? v : fallback;
}

static void add(int type, const char *number, const char *text)
{
	Msg *m = calloc(1, sizeof *m), **p = &store;
	m->index = next_index++; m->type = type; m->number = strdup(number); m->text = strdup(text);
	while (*p) p = &(*p)->next;
	*p = m;
}

unsigned Sms_Connection(const char *copyRight, unsigned port, unsigned baudRate,
	char **mobileType, char **copyRightToCom)
{
	*mobileType = NULL; *copyRightToCom = NULL;
	if (port != (unsigned)atoi(env_or("SMS_STANDIN_PORT", "1"))) return 0;
	connected = 1;
	*mobileType = strdup("Garberex stand-in GSM modem");
	*copyRightToCom = strdup(copyRight ? copyRight : "");
	return 1;
}

unsigned Sms_Disconnection(void)
{
	connected = 0;
	return 1;
}

static int valid_number(const char *s)
{
	if (*s == '+') s++;
	if (!*s) return 0;
	for (; *s; s++) if (*s < '0' || *s > '9') return 0;
	return 1;
}

static size_t utf8_chars(const char *s)
{
	size_t n = 0;
	for (; *s; s++) if ((*s & 0xC0) != 0x80) n++;
	return n;
}

unsigned Sms_Send(const char *number, const char *text)
{
	if (!connected || !number || !text) return 0;
	if (!valid_number(number) || utf8_chars(text) > 140) { add(2, number, text); return 0; }
	add(3, number, text);
	if (strcmp(number, env_or("SMS_STANDIN_NUMBER", "10000")) == 0) add(0, number, text);
	return 1;
}

unsigned Sms_Receive(const char *type, char **text)
{
	*text = NULL;
	if (!connected || !type || strlen(type) != 1 || type[0] < '0' || type[0] > '4') return 0;
	int t = type[0] - '0';
	size_t len = 1;
	for (Msg *m = store; m; m = m->next) len += strlen(m->number) + strlen(m->text) + 16;
	char *out = malloc(len), *o = out;
	*o = 0;
	for (Msg *m = store; m; m = m->next)
		if (t == 4 || m->type == t) {
			o += sprintf(o, "%s%u|%d|%s|%s", o == out ? "" : "\n", m->index, m->type, m->number, m->text);
			if (m->type == 0) m->type = 1;
		}
	*text = out;
	return 1;
}

unsigned Sms_Delete(const char *indexes)
{
	if (!connected || !indexes || !*indexes) return 0;
	char *list = strdup(indexes), *p = list;
	unsigned wanted[64]; int n = 0;
	while (*p) {   /* parse "1,2" or "1，2" (full-width comma is EF BC 8C in UTF-8) */
		char *end;
		unsigned long v = strtoul(p, &end, 10);
		if (end == p || n == 64) { free(list); return 0; }
		wanted[n++] = (unsigned)v;
		p = end;
		if (*p == ',') p++;
		else if (strncmp(p, "\xEF\xBC\x8C", 3) == 0) p += 3;
		else if (*p) { free(list); return 0; }
	}
	free(list);
	for (int i = 0; i < n; i++) {
		Msg *m = store;
		while (m && m->index != wanted[i]) m = m->next;
		if (!m) return 0;
	}
	for (int i = 0; i < n; i++)
		for (Msg **p2 = &store; *p2; p2 = &(*p2)->next)
			if ((*p2)->index == wanted[i]) {
				Msg *m = *p2; *p2 = m->next;
				free(m->number); free(m->text); free(m);
				break;
			}
	return 1;
}

unsigned Sms_AutoFlag(void)
{
	/* The stand-in stores incoming messages by itself while connected. */
	return connected ? 1 : 0;
}

unsigned Sms_NewFlag(void)
{
	if (!connected) return 0;
	for (Msg *m = store; m; m = m->next) if (m->type == 0) return 1;
	return 0;
}
