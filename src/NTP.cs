/*
 * Fetches the current UTC time from an NTP server over UDP without blocking the main thread, and
 * reports the result through a callback. GetTime creates a persistent GameObject only to host the
 * coroutine. The coroutine connects, sends a 48-byte request, polls each frame for the reply, then
 * reads the server's transmit timestamp. Every failure path closes the socket, calls back with
 * false and DateTime.UtcNow, and destroys the host object; success also destroys it.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using UnityEngine;

public class NTP
{
    /// <summary>
    /// Exists only so a static class can run a coroutine.
    /// </summary>
    private class NTPRequest : MonoBehaviour { } // Dummy monobehuaviour.
    public delegate void NTPCallback(bool success, DateTime time);

    public static void GetTime(NTPCallback callback)
    {
        NTPRequest ntp = new GameObject("NTP.GetTime").AddComponent<NTPRequest>();
        // Persisting the host keeps a scene load from cutting off the request.
        GameObject.DontDestroyOnLoad(ntp.gameObject);

        ntp.StartCoroutine(GetTimeAsync(ntp, callback));
    }

    private static IEnumerator GetTimeAsync(NTPRequest ntp, NTPCallback callback)
    {
        byte[] data = new byte[48];
        
        data[0] = 27; // Request header, do not include timestamp.

        IAsyncResult asyncResult = null;
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        try
        {
            // Host and port come from RemoteSettings, with built-in defaults. For UDP, connecting
            // only fixes the remote endpoint.
            asyncResult = socket.BeginConnect(RemoteSettings.GetString(RemoteSettingsKeys.NTPHost, "time.google.com"), RemoteSettings.GetInt(RemoteSettingsKeys.NTPPort, 123), null, null);
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }
        
        // Polling IsCompleted once per frame keeps the main thread free while the socket works.
        while (!asyncResult.IsCompleted)
        {
            yield return null;
        }
        
        try
        {
            socket.EndConnect(asyncResult);
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }

        try
        {
            asyncResult = socket.BeginSend(data, 0, data.Length, SocketFlags.None, null, null);
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }
        
        while (!asyncResult.IsCompleted)
        {
            yield return null;
        }
        try
        {
            socket.EndSend(asyncResult);
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }
        
        try
        {
            asyncResult = socket.BeginReceive(data, 0, data.Length, SocketFlags.None, null, null);
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }
        
        // A lost request or reply never completes the receive, so it fails after 5 seconds.
        float deadline = Time.realtimeSinceStartup + 5f;
        while (!asyncResult.IsCompleted)
        {
            if (Time.realtimeSinceStartup > deadline)
            {
                socket.Close();
                callback(false, DateTime.UtcNow); // Invoke callback with failure.
                GameObject.Destroy(ntp.gameObject);
                yield break;
            }
            yield return null;
        }
        
        try
        {
            socket.EndReceive(asyncResult);
            
            socket.Close();
        }

        catch
        {
            socket.Close();
            callback(false, DateTime.UtcNow); // Invoke callback with failure.
            GameObject.Destroy(ntp.gameObject);
            yield break;
        }
        
        // Bytes 40–43 and 44–47 are the big-endian seconds and fraction of the reply's transmit
        // timestamp, counted from 1900 in the NTP format.
        ulong intPart = ((ulong)data[40] << 24) | ((ulong)data[41] << 16) | ((ulong)data[42] << 8) | (ulong)data[43];
        ulong fractPart = ((ulong)data[44] << 24) | ((ulong)data[45] << 16) | ((ulong)data[46] << 8) | (ulong)data[47];

        // The fraction counts 2^32 units per second, so 0x80000000 gives 500 ms. Multiplying by
        // 1000 before dividing keeps precision and stays within a ulong.
        ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
        
        // The result is UTC, matching the UtcNow passed on failure, although the DateTime's Kind
        // is left Unspecified.
        callback(true, new DateTime(1900, 1, 1).AddMilliseconds((double)milliseconds)); // Invoke callback with success.

        GameObject.Destroy(ntp.gameObject);
    }
}
