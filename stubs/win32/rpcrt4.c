/*
 * Stand-in for Windows: rpcrt4's UuidCreateSequential, a version-1 UUID (RFC 4122) from the
 * time, a clock sequence chosen at random once per process, and the MAC address of the first
 * network interface that is up. Without one the node is random (multicast bit set) and the
 * result is RPC_S_UUID_LOCAL_ONLY, as on Windows. See win32.h.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <pthread.h>
#include <string.h>
#include <sys/random.h>

#define RPC_S_OK				0
#define RPC_S_UUID_LOCAL_ONLY	1824

typedef struct
{
	uint32_t Data1;
	uint16_t Data2;
	uint16_t Data3;
	uint8_t Data4[8];
} GUID;

static pthread_mutex_t uuid_lock = PTHREAD_MUTEX_INITIALIZER;
static int uuid_ready;
static int node_is_mac;
static uint8_t node[6];
static uint16_t clock_seq;
static uint64_t last_time;

static void uuid_init(void)
{
	struct ifaddrs *list, *ifa;
	static const uint8_t zero[6];
	if (getrandom(&clock_seq, sizeof(clock_seq), 0) != sizeof(clock_seq))
		clock_seq = (uint16_t)win32_filetime_now();
	if (getifaddrs(&list) == 0)
	{
		for (ifa = list; ifa != NULL && !node_is_mac; ifa = ifa->ifa_next)
		{
			struct sockaddr_ll *ll = (struct sockaddr_ll *)ifa->ifa_addr;
			if (ll == NULL || ll->sll_family != AF_PACKET || ll->sll_halen != 6
				|| (ifa->ifa_flags & IFF_LOOPBACK) != 0 || (ifa->ifa_flags & IFF_UP) == 0
				|| memcmp(ll->sll_addr, zero, 6) == 0)
				continue;
			memcpy(node, ll->sll_addr, 6);
			node_is_mac = 1;
		}
		freeifaddrs(list);
	}
	if (!node_is_mac)
	{
		int64_t now = win32_filetime_now();
		if (getrandom(node, sizeof(node), 0) != sizeof(node))
			memcpy(node, &now, sizeof(node));
		node[0] |= 0x01;
	}
	uuid_ready = 1;
}

EXPORT LONG WINAPI UuidCreateSequential(GUID *Uuid)
{
	/* 100-ns intervals since the UUID epoch, 1582-10-15; strictly rising within the process. */
	uint64_t t = (uint64_t)win32_filetime_now() + 5748192000000000ULL;
	pthread_mutex_lock(&uuid_lock);
	if (!uuid_ready)
		uuid_init();
	if (t <= last_time)
		t = last_time + 1;
	last_time = t;
	Uuid->Data1 = (uint32_t)t;
	Uuid->Data2 = (uint16_t)(t >> 32);
	Uuid->Data3 = (uint16_t)(((t >> 48) & 0x0FFF) | 0x1000);
	Uuid->Data4[0] = (uint8_t)(((clock_seq >> 8) & 0x3F) | 0x80);
	Uuid->Data4[1] = (uint8_t)clock_seq;
	memcpy(&Uuid->Data4[2], node, 6);
	pthread_mutex_unlock(&uuid_lock);
	return node_is_mac ? RPC_S_OK : RPC_S_UUID_LOCAL_ONLY;
}
