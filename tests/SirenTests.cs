/*
 * Builds a two-part WAV in memory, a tone followed by a zero-frequency part, and checks the
 * 44-byte header and each sample.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace JarvisGoldSaaS.Tests
{
    public class SirenTests
    {
        [Fact]
        public void WavHeaderCountsTheSamplesAndZeroFrequencyIsSilence()
        {
            // Each frequency is paired with a duration in milliseconds at the same index.
            using (MemoryStream stream = SirenAudioEngine.CreateWavStream(new int[] { 880, 0 }, new int[] { 160, 10 }))
            {
                byte[] wav = stream.ToArray();
                // 160 ms of tone is 7056 samples and 10 ms of silence is 441, two bytes each.
                int tone = 7056, samples = 7056 + 441;
                // The stream must be rewound so a player reads it from the start.
                Assert.Equal(0, stream.Position);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
                // The RIFF size is 36 header bytes plus the data bytes.
                Assert.Equal(36 + samples * 2, BitConverter.ToInt32(wav, 4));
                Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
                Assert.Equal(1, BitConverter.ToInt16(wav, 22));
                Assert.Equal(44100, BitConverter.ToInt32(wav, 24));
                Assert.Equal(16, BitConverter.ToInt16(wav, 34));
                Assert.Equal(samples * 2, BitConverter.ToInt32(wav, 40));
                Assert.Equal(44 + samples * 2, wav.Length);

                bool sound = false;
                // One nonzero sample is enough because a sine wave can start at zero.
                for (int i = 0; i < tone; i++) sound |= BitConverter.ToInt16(wav, 44 + i * 2) != 0;
                Assert.True(sound);
                for (int i = tone; i < samples; i++) Assert.Equal(0, BitConverter.ToInt16(wav, 44 + i * 2));
            }
        }
    }
}
