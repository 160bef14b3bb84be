// The server's serialized-action event type (as in 009 PoloniexServerCore.cs).
using System;

namespace BittrexServer
{
    public delegate void SyncCheckInvocation(Action command);
}
