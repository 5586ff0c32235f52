/*
 * Synthesizes alert tones in memory as 16-bit mono 44.1 kHz PCM WAV and plays them off the UI
 * thread. PlaySirenPattern picks one of two frequency and duration sequences by type and hands
 * them to CreateWavStream. A SoundPlayer then plays that stream to the end before both are
 * disposed.
 */
using System;
using System.IO;
using System.Media;
using System.Threading;

namespace JarvisGoldSaaS
{
    public static class SirenAudioEngine
    {
        /// <summary>
        /// freqs and durationsMs are read by matching index, so durationsMs needs at least as many
        /// entries as freqs.
        /// </summary>
        public static MemoryStream CreateWavStream(int[] freqs, int[] durationsMs)
        {
            int sampleRate = 44100;
            int totalSamples = 0;
            for (int i = 0; i < durationsMs.Length; i++)
                totalSamples += (sampleRate * durationsMs[i]) / 1000;

            int dataSize = totalSamples * 2;
            MemoryStream stream = new MemoryStream(44 + dataSize);
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(sampleRate);
            // The byte rate is sampleRate times 2 bytes per mono 16-bit frame, and the next value
            // is that 2-byte block alignment.
            writer.Write(sampleRate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);

            double phase = 0;
            for (int i = 0; i < freqs.Length; i++)
            {
                int freq = freqs[i];
                int n = (sampleRate * durationsMs[i]) / 1000;
                for (int j = 0; j < n; j++)
                {
                    if (freq <= 0)
                    {
                        // A frequency of 0 writes silence, which forms the gaps between tones.
                        writer.Write((short)0);
                    }
                    else
                    {
                        double amp = 1.0;
                        // Amplitude ramps up and down over up to 600 samples, or over a sixth of
                        // the segment when that is shorter; a 160 ms tone ramps over 600.
                        int fadeSamples = Math.Min(600, n / 6);
                        if (j < fadeSamples) amp = (double)j / fadeSamples;
                        else if (j > n - fadeSamples) amp = (double)(n - j) / fadeSamples;

                        // Mixes the fundamental with its second harmonic. The weights sum to 1, so
                        // the 26000 peak stays inside the short range.
                        double sample = Math.Sin(phase) * 0.75 + Math.Sin(2.0 * phase) * 0.25;
                        short val = (short)((sample * 26000) * amp);
                        writer.Write(val);
                        // Phase carries across segments, so each tone starts where the previous
                        // one stopped.
                        phase += 2.0 * Math.PI * freq / sampleRate;
                        if (phase > 2.0 * Math.PI) phase -= 2.0 * Math.PI;
                    }
                }
            }

            writer.Flush();
            // Rewinds so the player reads from the header.
            stream.Position = 0;
            return stream;
        }

        public static void PlaySirenPattern(string type)
        {
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    int[] freqs;
                    int[] durs;

                    // These three types get the alternating two-tone pattern (1500 ms, 66150
                    // samples); any other value, including null, gets the rising three-note
                    // pattern of 1380 ms.
                    if (type == "FROG" || type == "SHORT" || type == "SELL")
                    {
                        freqs = new int[] { 1760, 988, 1760, 988, 0, 1760, 988, 1760, 988 };
                        durs = new int[] { 160, 160, 160, 200, 80, 160, 160, 160, 260 };
                    }
                    else
                    {
                        freqs = new int[] { 880, 0, 1175, 0, 1568, 0, 880, 0, 1175, 0, 1568 };
                        durs = new int[] { 150, 30, 150, 30, 250, 90, 150, 30, 150, 30, 320 };
                    }

                    using (MemoryStream stream = CreateWavStream(freqs, durs))
                    {
                        using (SoundPlayer player = new SoundPlayer(stream))
                        {
                            player.PlaySync();
                        }
                    }
                }
                catch { }
            });
        }
    }
}
