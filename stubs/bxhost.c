/*
 * Stand-in for the biofeedback host, which can't be had here. It listens on 127.0.0.1, on the port
 * that BX_HOST_PORT sets (default 5460), and serves one client at a time: it announces one channel,
 * then sends the numbers of the text file named on its command line as sample blocks, 4 samples
 * every 250 ms (16 Hz), starting over at the file's end, until the client leaves; then it waits for
 * the next one. It runs until stopped. Lines: "channel <id> <sample rate> <name>", "samples <id> <v> ...".
 */
#include <arpa/inet.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define BLOCK 4
#define RATE 16

int main(int argc, char **argv)
{
    static double values[100000];
    int count = 0, one = 1, server, client;
    const char *port = getenv("BX_HOST_PORT");
    struct sockaddr_in address = {0};
    FILE *file = argc == 2 ? fopen(argv[1], "r") : NULL;
    if (file == NULL) {
        fprintf(stderr, "usage: bxhost <file of sample values>\n");
        return 2;
    }
    while (count < 100000 && fscanf(file, "%lf", &values[count]) == 1)
        count++;
    fclose(file);
    if (count == 0) {
        fprintf(stderr, "bxhost: %s holds no numbers\n", argv[1]);
        return 2;
    }
    signal(SIGPIPE, SIG_IGN);
    address.sin_family = AF_INET;
    address.sin_port = htons(port && *port ? atoi(port) : 5460);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    server = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(server, (struct sockaddr *)&address, sizeof address) != 0 || listen(server, 4) != 0) {
        perror("bxhost");
        return 1;
    }
    printf("bxhost: listening on 127.0.0.1:%d\n", ntohs(address.sin_port));
    fflush(stdout);
    while ((client = accept(server, NULL, NULL)) >= 0) {
        char line[BLOCK * 32 + 32];
        int next = 0, sent = dprintf(client, "channel 1 %d Feedback\n", RATE);
        while (sent > 0) {
            int length = sprintf(line, "samples 1");
            for (int i = 0; i < BLOCK; i++, next = (next + 1) % count)
                length += sprintf(line + length, " %.17g", values[next]);
            line[length++] = '\n';
            sent = send(client, line, length, 0);
            usleep(1000000 / RATE * BLOCK);
        }
        close(client);
    }
    return 0;
}
