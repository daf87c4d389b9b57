/*
 * Stand-in for the native AVInfo.dll, which can't be had: GetCompInfo writes this computer's
 * information (OS and kernel, CPU model and cores, memory) into msg as UTF-8 text, NUL-terminated
 * within len. The build compiles it into libAVInfo.so, where Mono finds DllImport("AVInfo.dll").
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/utsname.h>
#include <sys/sysinfo.h>

/* Copies the value of the first line of path that starts with key, without its quotes. */
static void read_value(const char *path, const char *key, char *out, size_t size)
{
	char line[512];
	FILE *f = fopen(path, "r");
	snprintf(out, size, "unknown");
	if (!f)
		return;
	while (fgets(line, sizeof line, f))
	{
		if (strncmp(line, key, strlen(key)) == 0)
		{
			char *value = strpbrk(line + strlen(key), ":=");
			value = value ? value + 1 : line + strlen(key);
			value += strspn(value, " \t\"");
			value[strcspn(value, "\"\n")] = '\0';
			snprintf(out, size, "%s", value);
			break;
		}
	}
	fclose(f);
}

void GetCompInfo(char *msg, unsigned int len)
{
	char os[256], cpu[256];
	struct utsname un;
	struct sysinfo si;

	if (len == 0)
		return;
	read_value("/etc/os-release", "PRETTY_NAME", os, sizeof os);
	read_value("/proc/cpuinfo", "model name", cpu, sizeof cpu);
	uname(&un);
	sysinfo(&si);
	snprintf(msg, len,
		"Operating system: %s\r\nKernel: %s %s (%s)\r\nComputer name: %s\r\n"
		"Processor: %s\r\nCores: %ld\r\nMemory: %llu MB total, %llu MB free\r\n",
		os, un.sysname, un.release, un.machine, un.nodename,
		cpu, sysconf(_SC_NPROCESSORS_ONLN),
		(unsigned long long)si.totalram * si.mem_unit / (1024 * 1024),
		(unsigned long long)si.freeram * si.mem_unit / (1024 * 1024));
}
