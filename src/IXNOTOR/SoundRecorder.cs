using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IXNOTOR
{
    [RequireComponent(typeof(AudioSource))]
    public class SoundRecorder : MonoBehaviour
    {
        #region Variables
        public dfButton okButton;
        public dfButton recordButton;
        public dfButton playButton;
        public dfLabel currentlyRecordingLabel;
        public dfButton cancelButton;
        public dfLabel soundRecorderTitle;
        /// <summary>
        /// Size of a canonical PCM WAV header: 12 bytes RIFF, 24 bytes fmt chunk, 8 bytes data
        /// chunk head.
        /// </summary>
        private const int HEADER_SIZE = 44;
        private bool micConnected;
        private int minFreq;
        private int maxFreq;
        private AudioSource goAudioSource;
        private float recordStartTime;
        #endregion

        private void Start()
        {
            Debug.Log("LOADING SOUND RECORDER");
            this.recordButton.Text = CLabel.getLabel(LabelID.RECORD);
            this.okButton.Text = CLabel.getLabel(LabelID.OK);
            this.cancelButton.Text = CLabel.getLabel(LabelID.CANCEL);
            this.playButton.Text = CLabel.getLabel(LabelID.LISTENRECORD);
            this.currentlyRecordingLabel.Text = CLabel.getLabel(LabelID.RECORDINGINPROGRESS);
            this.soundRecorderTitle.Text = CLabel.getLabel(LabelID.AUDIORECORDERTITLE);
            // Play and OK stay disabled until a recording has been stopped.
            this.playButton.Disable();
            this.okButton.Disable();
            this.currentlyRecordingLabel.Opacity = 0;
            if (Microphone.devices.Length <= 0)
            {
                Debug.LogWarning("Microphone not connected!");
            }
            else
            {
                for (int index = 0; index < Microphone.devices.Length; index++)
                {
                    Debug.Log(Microphone.devices[index]);
                }
                this.micConnected = true;
                // null queries the default device; maxFreq becomes the recording rate.
                Microphone.GetDeviceCaps(null, out this.minFreq, out this.maxFreq);
                if (minFreq == 0 && maxFreq == 0)
                {
                    // ... meaning 44100 Hz can be used as the recording sampling rate
                    maxFreq = 44100;
                }

                goAudioSource = GetComponent<AudioSource>();
            }
        }

        public void ToggleRecord()
        {
            // Without a microphone Start found no device and fetched no audio source.
            if (!this.micConnected)
                return;
            if (!Microphone.IsRecording(Microphone.devices[0]))
            {
                this.recordButton.Text = CLabel.getLabel(LabelID.STOPRECORDING);
                this.currentlyRecordingLabel.Opacity = 1;
                Debug.Log("RECORDING...");
                // Default device, looping 20 s buffer at maxFreq: at 44100 Hz the clip holds
                // 882,000 samples per channel, and recording past 20 s overwrites the start.
                this.recordStartTime = Time.realtimeSinceStartup;
                goAudioSource.clip = Microphone.Start(null, true, 20, maxFreq);
            }
            else
            {
                this.recordButton.Text = CLabel.getLabel(LabelID.RECORD);
                this.playButton.Enable();
                this.okButton.Enable();
                this.currentlyRecordingLabel.Opacity = 0;
                Debug.Log("STOP RECORDING !");
                // The take is cut at the write position; a take longer than the buffer keeps its
                // last 20 s, read on from the write position so that they stay in order.
                int position = Microphone.GetPosition(null);
                Microphone.End(null);
                AudioClip buffer = goAudioSource.clip;
                int length = (Time.realtimeSinceStartup - this.recordStartTime < 20) ? Mathf.Max(position, 1) : buffer.samples;
                float[] samples = new float[length * buffer.channels];
                buffer.GetData(samples, (length == buffer.samples) ? position : 0);
                goAudioSource.clip = AudioClip.Create(buffer.name, length, buffer.channels, buffer.frequency, false);
                goAudioSource.clip.SetData(samples, 0);
            }
        }

        public void PlaySound()
        {
            if (goAudioSource.clip == null)
            {
                Debug.Log("NO SOUND YET");
            }
            else
            {
                Debug.Log("PLAY");
                goAudioSource.Play();
            }
        }

        /// <summary>
        /// Control the behaviour of the "Ok" button
        /// </summary>
        public void OKButtonClicked()
        {
            Debug.Log("OK");
            // Without a clip nothing is written; the recorder object is destroyed either way.
            if (goAudioSource.clip != null)
            {
                Save("newrecord", goAudioSource.clip);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Control the behaviour of the "Cancel" button
        /// </summary>
        public void CancelButtonClicked()
        {
            Debug.Log("Cancel");
            Destroy(gameObject);
        }

        /// <summary>
        /// Save the audio recording to hard drive & pass the file path to gui
        /// </summary>
        /// <param name="filename">local audio file name</param>
        /// <param name="clip">audio file clip</param>
        /// <returns></returns>
        private bool Save(string filename, AudioClip clip)
        {
            // The extension match ignores case: "newrecord" becomes "newrecord.wav", while
            // "take.WAV" is kept.
            if (!filename.ToLower().EndsWith(".wav"))
            {
                filename += ".wav";
            }

            var filepath = Path.Combine(Application.persistentDataPath, filename);
            // The path is handed on before the file is written.
            GameObject.Find("IxnoTor").GetComponent<CGuiGeoSound>().RecordedSound(filepath);
            Debug.Log("Save to " + filepath);
            // Make sure directory exists if user is saving to sub dir.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));

            // Order matters: 44 placeholder bytes, then the samples, then the header written over
            // the placeholder, since the RIFF size needs the final file length.
            using (var fileStream = CreateEmpty(filepath))
            {
                ConvertAndWrite(fileStream, clip);

                WriteHeader(fileStream, clip);
            }
            return true;
        }

        /// <summary>
        /// Creeate new empty sound file with header
        /// </summary>
        /// <param name="filepath">new sound file</param>
        /// <returns>byte stream</returns>
        private FileStream CreateEmpty(string filepath)
        {
            var fileStream = new FileStream(filepath, FileMode.Create);
            byte emptyByte = new byte();

            for (int i = 0; i < HEADER_SIZE; i++) //preparing the header
            {
                fileStream.WriteByte(emptyByte);
            }

            return fileStream;
        }

        /// <summary>
        /// Convert sound files data from float[] samples to Int16 and save its in new file
        /// </summary>
        /// <param name="fileStream">new sound file</param>
        /// <param name="clip">current audio file</param>
        private void ConvertAndWrite(FileStream fileStream, AudioClip clip)
        {
            float[] samples = new float[clip.samples];

            clip.GetData(samples, 0);

            Int16[] intData = new Int16[samples.Length];
            //converting in 2 float[] steps to Int16[], //then Int16[] to Byte[]

            Byte[] bytesData = new Byte[samples.Length * 2];
            //bytesData array is twice the size of
            //dataSource array because a float converted in Int16 is 2 bytes.

            int rescaleFactor = Int16.MaxValue; //to convert float to Int16

            for (int i = 0; i < samples.Length; i++)
            {
                // Samples are expected within [-1, 1]; 0.5 becomes 16383 because the cast
                // truncates 16383.5.
                intData[i] = (short)(samples[i] * rescaleFactor);
                Byte[] byteArr = new Byte[2];
                // BitConverter uses machine byte order; WAV fields are little-endian.
                byteArr = BitConverter.GetBytes(intData[i]);
                byteArr.CopyTo(bytesData, i * 2);
            }

            fileStream.Write(bytesData, 0, bytesData.Length);
        }

        /// <summary>
        /// Write sound file header
        /// </summary>
        /// <param name="fileStream">new sound file</param>
        /// <param name="clip">current audio file</param>
        private void WriteHeader(FileStream fileStream, AudioClip clip)
        {

            var hz = clip.frequency;
            var channels = clip.channels;
            var samples = clip.samples;

            // Rewinds onto the 44 placeholder bytes; the samples after them stay.
            fileStream.Seek(0, SeekOrigin.Begin);

            Byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
            fileStream.Write(riff, 0, 4);

            // Length is a long, so only its low 4 bytes are written on a little-endian machine.
            // 882,000 mono samples give 1,764,044 bytes and a RIFF size of 1,764,036.
            Byte[] chunkSize = BitConverter.GetBytes(fileStream.Length - 8);
            fileStream.Write(chunkSize, 0, 4);

            Byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
            fileStream.Write(wave, 0, 4);

            Byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
            fileStream.Write(fmt, 0, 4);

            // 16 is the fmt chunk size for PCM, and format 1 marks uncompressed PCM.
            Byte[] subChunk1 = BitConverter.GetBytes(16);
            fileStream.Write(subChunk1, 0, 4);

            UInt16 one = 1;

            Byte[] audioFormat = BitConverter.GetBytes(one);
            fileStream.Write(audioFormat, 0, 2);

            // channels is an int; only its first 2 bytes are written.
            Byte[] numChannels = BitConverter.GetBytes(channels);
            fileStream.Write(numChannels, 0, 2);

            Byte[] sampleRate = BitConverter.GetBytes(hz);
            fileStream.Write(sampleRate, 0, 4);

            Byte[] byteRate = BitConverter.GetBytes(hz * channels * 2); // sampleRate * bytesPerSample*number of channels, here 44100*2*2
            fileStream.Write(byteRate, 0, 4);

            // Bytes per sample frame: 2 for mono, 4 for stereo.
            UInt16 blockAlign = (ushort)(channels * 2);
            fileStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

            UInt16 bps = 16;
            Byte[] bitsPerSample = BitConverter.GetBytes(bps);
            fileStream.Write(bitsPerSample, 0, 2);

            Byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
            fileStream.Write(datastring, 0, 4);

            // Data size in bytes: 882,000 mono samples give 1,764,000.
            Byte[] subChunk2 = BitConverter.GetBytes(samples * channels * 2);
            fileStream.Write(subChunk2, 0, 4);
        }
    }
}
