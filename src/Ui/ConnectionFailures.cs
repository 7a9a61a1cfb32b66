/*
 * Walks a connection exception and everything nested in it, outermost first, and returns the first
 * cause that maps to a known reason, or Other when none does. Causes walks with an explicit stack,
 * entering every inner exception of an AggregateException and the single InnerException of any
 * other exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;

namespace CallaVia.PrintClient.Ui;

/// <summary>Sorts a failed connection attempt into the reason a person is shown.</summary>
public static class ConnectionFailures
{
    public static ConnectionFailure Classify(Exception failure)
    {
        // The first match wins, so an outer HttpRequestException with status 404 is reported
        // before a socket error inside it.
        foreach (Exception cause in Causes(failure))
        {
            switch (cause)
            {
                case SocketException socket:
                    // These are name-lookup failures.
                    if (socket.SocketErrorCode is SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData)
                        return ConnectionFailure.ServerNotFound;
                    if (socket.SocketErrorCode == SocketError.ConnectionRefused)
                        return ConnectionFailure.ServerRefused;
                    if (socket.SocketErrorCode == SocketError.TimedOut)
                        return ConnectionFailure.TimedOut;
                    // Other socket errors fall through to the next cause.
                    break;
                // Raised when the TLS handshake fails.
                case AuthenticationException:
                    return ConnectionFailure.CertificateProblem;
                case HttpRequestException http:
                    // Only 404 is sorted here; other status codes go on to the inner causes.
                    if (http.StatusCode == HttpStatusCode.NotFound)
                        return ConnectionFailure.NotACallaViaServer;
                    break;
                // TaskCanceledException derives from OperationCanceledException, so a cancelled
                // request is reported as a timeout.
                case TimeoutException:
                case OperationCanceledException:
                    return ConnectionFailure.TimedOut;
            }
        }
        // A null failure also ends here, because Causes yields nothing for it.
        return ConnectionFailure.Other;
    }

    /// <summary>The failure and every exception inside it, outermost first.</summary>
    static IEnumerable<Exception> Causes(Exception failure)
    {
        Stack<Exception> pending = new();
        if (failure != null)
            pending.Push(failure);

        while (pending.Count > 0)
        {
            Exception current = pending.Pop();
            // Yielded lazily, so Classify stops walking at its first match.
            yield return current;

            if (current is AggregateException aggregate)
            {
                // Pushed in reverse so the first inner exception is popped first: inners A and B
                // push B then A, and A is visited first.
                for (int i = aggregate.InnerExceptions.Count - 1; i >= 0; i--)
                    pending.Push(aggregate.InnerExceptions[i]);
            }
            else if (current.InnerException != null)
            {
                pending.Push(current.InnerException);
            }
        }
    }
}
