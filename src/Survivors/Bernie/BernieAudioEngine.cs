/*
 * A small software mixer that plays mono float samples through the Windows waveOut API on a
 * background thread. Start opens the default device as 16-bit stereo at 44.1 kHz and launches Run,
 * which cycles four buffers. Whenever the device marks a buffer done, Mix sums the active voices
 * into it with per-voice left and right gains; Run then clamps the result, converts it to 16-bit
 * and queues it again. Play adds a Voice to a shared list under a lock, and callers may change its
 * gains or stop it from another thread. LoadWav decodes a 16-bit PCM WAV into mono floats at the
 * engine's rate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;

namespace BernieMod.Survivors.Bernie
{
    public static class BernieAudioEngine
    {
        public const int SampleRate = 44100;
        /// <summary>
        /// 768 frames at 44100 Hz last about 17.4 ms. With four buffers queued, roughly 70 ms of
        /// audio is in flight.
        /// </summary>
        private const int FramesPerBuffer = 768;
        private const int BufferCount = 4;
        /// <summary>
        /// A hand-laid WAVEHDR of 48 bytes: the data pointer sits at offset 0, the buffer length at
        /// 8 and dwFlags at 24. These offsets follow the 64-bit layout of the struct.
        /// </summary>
        private const int HeaderSize = 4 * 12;
        private const int FlagsOffset = 24;
        /// <summary>
        /// The device sets this bit when it has finished with a buffer. Run also sets it on fresh
        /// buffers so that they count as free on the first pass.
        /// </summary>
        private const int WHDR_DONE = 1;

        /// <summary>
        /// Mirrors the field order of WAVEFORMATEX, and sequential layout keeps the marshalled
        /// fields in that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WaveFormatEx
        {
            public ushort wFormatTag, nChannels;
            public uint nSamplesPerSec, nAvgBytesPerSec;
            public ushort nBlockAlign, wBitsPerSample, cbSize;
        }

        [DllImport("winmm.dll")]
        private static extern int waveOutOpen(out IntPtr hWaveOut, uint uDeviceID, ref WaveFormatEx lpFormat, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
        [DllImport("winmm.dll")]
        private static extern int waveOutPrepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveOutUnprepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveOutWrite(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("winmm.dll")]
        private static extern int waveOutReset(IntPtr hWaveOut);
        [DllImport("winmm.dll")]
        private static extern int waveOutClose(IntPtr hWaveOut);

        private static IntPtr device;
        private static Thread thread;
        /// <summary>
        /// Volatile so the audio thread sees the write that Stop makes from another thread.
        /// </summary>
        private static volatile bool running;
        /// <summary>
        /// Shared by Play on the caller's thread and Mix on the audio thread. Both lock the list
        /// itself before touching it.
        /// </summary>
        private static readonly List<Voice> voices = new List<Voice>();

        /// <summary>
        /// pos counts samples into data and advances only on the audio thread. Mix reads the left
        /// and right gains once per buffer, so a change takes effect at the next buffer. Setting
        /// stopped ends the voice, which the next Mix removes. When loop is set, playback wraps to
        /// the first sample.
        /// </summary>
        public class Voice
        {
            public float[] data;
            public int pos;
            public volatile float left, right;
            public volatile bool stopped;
            public bool loop;
        }

        public static bool Start()
        {
            // Repeated calls are harmless and return true while the engine is already running.
            if (running)
            {
                return true;
            }
            // nBlockAlign is 2 channels × 2 bytes = 4, so the average byte rate is 44100 × 4 =
            // 176400.
            WaveFormatEx fmt = new WaveFormatEx
            {
                wFormatTag = 1,
                nChannels = 2,
                nSamplesPerSec = SampleRate,
                wBitsPerSample = 16,
                nBlockAlign = 4,
                nAvgBytesPerSec = SampleRate * 4
            };
            // uint.MaxValue selects the wave mapper, meaning the default device. Open flags of 0
            // request no callback, so Run learns that a buffer is complete by polling its flags.
            int r = waveOutOpen(out device, uint.MaxValue, ref fmt, IntPtr.Zero, IntPtr.Zero, 0);
            if (r != 0)
            {
                Log.Error("BernieAudioEngine: waveOutOpen failed " + r);
                return false;
            }
            running = true;
            thread = new Thread(Run)
            {
                IsBackground = true,
                Name = "BernieAudio",
                Priority = ThreadPriority.AboveNormal
            };
            thread.Start();
            // Stop is hooked to application quit so the thread ends and Run's finally block closes
            // the device.
            Application.quitting += Stop;
            Log.Info("BernieAudioEngine started");
            return true;
        }

        /// <summary>
        /// Clears running and waits up to 500 ms for Run to release the device, returning anyway if
        /// it takes longer.
        /// </summary>
        public static void Stop()
        {
            running = false;
            thread?.Join(500);
        }

        /// <summary>
        /// Returns null when the engine is not running or data is null, so callers must check the
        /// result. Several voices can share one data array because each voice keeps its own pos.
        /// </summary>
        public static Voice Play(float[] data, float left, float right, bool loop = false)
        {
            if (!running || data == null)
            {
                return null;
            }
            Voice v = new Voice { data = data, left = left, right = right, loop = loop };
            lock (voices)
            {
                voices.Add(v);
            }
            return v;
        }

        private static void Run()
        {
            IntPtr[] headers = new IntPtr[BufferCount];
            IntPtr[] pcm = new IntPtr[BufferCount];
            // 768 frames × 2 channels × 2 bytes = 3072 bytes. mix and outBuf hold 1536 interleaved
            // stereo samples.
            int byteSize = FramesPerBuffer * 4;
            float[] mix = new float[FramesPerBuffer * 2];
            short[] outBuf = new short[FramesPerBuffer * 2];
            for (int i = 0; i < BufferCount; i++)
            {
                pcm[i] = Marshal.AllocHGlobal(byteSize);
                headers[i] = Marshal.AllocHGlobal(HeaderSize);
                // The header is zeroed, then given its data pointer and length, before it is
                // prepared.
                for (int o = 0; o < HeaderSize; o += 4)
                {
                    Marshal.WriteInt32(headers[i], o, 0);
                }
                Marshal.WriteIntPtr(headers[i], 0, pcm[i]);
                Marshal.WriteInt32(headers[i], 8, byteSize);
                waveOutPrepareHeader(device, headers[i], HeaderSize);
                // Marking the prepared header done lets the first loop pass fill and queue all
                // four buffers at once.
                Marshal.WriteInt32(headers[i], FlagsOffset, Marshal.ReadInt32(headers[i], FlagsOffset) | WHDR_DONE);
            }
            try
            {
                while (running)
                {
                    bool any = false;
                    for (int i = 0; i < BufferCount; i++)
                    {
                        int flags = Marshal.ReadInt32(headers[i], FlagsOffset);
                        if ((flags & WHDR_DONE) == 0)
                        {
                            continue;
                        }
                        Mix(mix);
                        for (int j = 0; j < mix.Length; j++)
                        {
                            float s = mix[j];
                            // Clamping to [-1, 1] before scaling makes loud mixes clip instead of
                            // wrapping when cast to short. For example, 1.5 becomes 1, which
                            // becomes 32767.
                            s = s > 1f ? 1f : (s < -1f ? -1f : s);
                            outBuf[j] = (short)(s * 32767f);
                        }
                        Marshal.Copy(outBuf, 0, pcm[i], outBuf.Length);
                        // The done bit is cleared before the write so that later passes skip this
                        // buffer until the device hands it back.
                        Marshal.WriteInt32(headers[i], FlagsOffset, flags & ~WHDR_DONE);
                        waveOutWrite(device, headers[i], HeaderSize);
                        any = true;
                    }
                    if (!any)
                    {
                        // The thread sleeps only when no buffer was free. A 3 ms sleep is well
                        // under one 17 ms buffer, so the queue does not run dry.
                        Thread.Sleep(3);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("BernieAudioEngine: " + e);
            }
            finally
            {
                // Reset returns every queued buffer, so each header can then be unprepared and
                // freed.
                waveOutReset(device);
                for (int i = 0; i < BufferCount; i++)
                {
                    waveOutUnprepareHeader(device, headers[i], HeaderSize);
                    Marshal.FreeHGlobal(headers[i]);
                    Marshal.FreeHGlobal(pcm[i]);
                }
                waveOutClose(device);
            }
        }

        private static void Mix(float[] mix)
        {
            // Voices are walked from the end so that RemoveAt does not skip the next entry.
            Array.Clear(mix, 0, mix.Length);
            lock (voices)
            {
                for (int vi = voices.Count - 1; vi >= 0; vi--)
                {
                    Voice v = voices[vi];
                    float l = v.left;
                    float r = v.right;
                    int frames = mix.Length / 2;
                    for (int f = 0; f < frames && !v.stopped; f++)
                    {
                        // A voice that ends partway through a buffer breaks out and contributes
                        // silence for the rest of it. A looping voice instead wraps to 0 within
                        // the same buffer.
                        if (v.pos >= v.data.Length)
                        {
                            if (v.loop)
                            {
                                v.pos = 0;
                            }
                            else
                            {
                                v.stopped = true;
                                break;
                            }
                        }
                        float s = v.data[v.pos++];
                        // Each mono sample goes to both channels, scaled by its gain. Sums from
                        // overlapping voices can exceed 1, which Run clamps later.
                        mix[f * 2] += s * l;
                        mix[f * 2 + 1] += s * r;
                    }
                    if (v.stopped)
                    {
                        voices.RemoveAt(vi);
                    }
                }
            }
        }

        /// <summary>
        /// Chunk scanning starts at byte 12, past the RIFF header. Within fmt, channels, rate and
        /// bits sit at chunk offsets 10, 12 and 22. Without a fmt chunk the defaults are mono,
        /// 44100 Hz and 16-bit. The file is rejected when it has no data chunk or is not 16-bit.
        /// </summary>
        public static float[] LoadWav(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            int chans = 1, rate = SampleRate, bits = 16, dataPos = -1, dataLen = 0;
            int p = 12;
            while (p + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, p, 4);
                int size = BitConverter.ToInt32(bytes, p + 4);
                if (id == "fmt ")
                {
                    chans = BitConverter.ToInt16(bytes, p + 10);
                    rate = BitConverter.ToInt32(bytes, p + 12);
                    bits = BitConverter.ToInt16(bytes, p + 22);
                }
                else if (id == "data")
                {
                    dataPos = p + 8;
                    // Clamped so a truncated file whose data size is overstated is not read past
                    // its end. The size is unsigned: a streamed file's 0xFFFFFFFF reads to the end.
                    dataLen = (int)Math.Min((uint)size, (uint)(bytes.Length - dataPos));
                    break;
                }
                // Chunks are padded to an even length, so an odd size skips one extra byte.
                p += 8 + size + (size & 1);
            }
            if (dataPos < 0 || bits != 16)
            {
                throw new InvalidDataException($"{path}: need 16-bit PCM wav (bits={bits})");
            }
            // For example, 88200 data bytes in stereo give 88200 / 4 = 22050 frames. Channels are
            // averaged to mono, and dividing by 32768 maps samples into [-1, 1).
            int frames = dataLen / (2 * chans);
            float[] mono = new float[frames];
            for (int i = 0; i < frames; i++)
            {
                float sum = 0f;
                for (int c = 0; c < chans; c++)
                {
                    sum += BitConverter.ToInt16(bytes, dataPos + (i * chans + c) * 2) / 32768f;
                }
                mono[i] = sum / chans;
            }
            if (rate == SampleRate)
            {
                return mono;
            }
            // The long product avoids overflow. For example, 22050 frames at 22050 Hz give 44100
            // output frames at ratio 0.5, so output 3 reads x = 1.5, halfway between mono[1] and
            // mono[2]. x1 is clamped to the last frame.
            int outFrames = (int)((long)frames * SampleRate / rate);
            float[] resampled = new float[outFrames];
            double ratio = (double)rate / SampleRate;
            for (int i = 0; i < outFrames; i++)
            {
                double x = i * ratio;
                int x0 = (int)x;
                int x1 = Math.Min(x0 + 1, frames - 1);
                float fr = (float)(x - x0);
                resampled[i] = mono[x0] * (1 - fr) + mono[x1] * fr;
            }
            return resampled;
        }
    }
}
