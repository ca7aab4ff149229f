// Stand-in for DashScope's speech WebSockets: /tts speaks the text with espeak-ng and sends it as
// s16le mono PCM; /asr hands the PCM it gets to pocketsphinx_continuous and sends back its words.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services
{
    internal static class Speech
    {
        /// <summary>
        /// The TTS clients read 4096 bytes at a time, so audio goes in messages of that size.
        /// </summary>
        private const int audioChunk = 4096;

        /// <summary>
        /// run-task (streaming "out" or "duplex", text in payload.input.text), then for duplex
        /// continue-task with more text and finish-task. Answers task-started, the audio of each
        /// text followed by result-generated, then task-finished; task-failed for what is wrong.
        /// </summary>
        internal static async Task Tts(HttpContext c)
        {
            TaskSocket s = await TaskSocket.Accept(c);
            if (s == null)
            {
                return;
            }
            string streaming = null; // null while no task runs
            JsonObject parameters = null;
            double audioSeconds = 0;
            int sentences = 0, characters = 0;
            while (true)
            {
                (WebSocketMessageType type, byte[] data) = await s.Receive();
                if (type == WebSocketMessageType.Close)
                {
                    break;
                }
                JsonObject msg = TaskSocket.Instruction(type, data, out string action);
                string taskId = StandInServices.Str(msg?["header"]?["task_id"]);
                string text = StandInServices.Str(msg?["payload"]?["input"]?["text"]);
                string fault = null;
                if (streaming == null && taskId != null)
                {
                    s.taskId = taskId;
                }
                if (msg == null)
                {
                    fault = "the message is not a JSON instruction with header.action";
                }
                else if (string.IsNullOrEmpty(taskId))
                {
                    fault = "header.task_id is missing";
                }
                else if (action == "run-task" && streaming == null)
                {
                    string mode = StandInServices.Str(msg["header"]["streaming"]) ?? "out";
                    // Only header.streaming, payload.task, sample_rate, volume, rate and pitch are
                    // read in this stub. parameters.format and parameters.voice are ignored, so
                    // the audio is always raw s16le PCM and the voice follows the script of the
                    // text. DashScope's speech synthesis instead takes the output format (such as
                    // mp3, wav or pcm) and the voice from the request.
                    parameters = msg["payload"]?["parameters"] as JsonObject ?? new JsonObject();
                    int rate = StandInServices.Int(parameters["sample_rate"], 22050);
                    fault = StandInServices.Str(msg["payload"]?["task"]) != "tts" ? "payload.task must be tts"
                        : mode != "out" && mode != "duplex" ? "header.streaming must be out or duplex"
                        : mode == "out" && string.IsNullOrWhiteSpace(text) ? "payload.input.text is empty"
                        : rate < 8000 || rate > 48000 ? "sample_rate must be between 8000 and 48000" : null;
                    if (fault == null)
                    {
                        streaming = mode;
                        audioSeconds = 0;
                        sentences = characters = 0;
                        await s.Event("task-started");
                    }
                }
                else if (streaming == null)
                {
                    fault = action + " without a running task";
                }
                else if (taskId != s.taskId)
                {
                    fault = "task_id " + taskId + " is not the running task " + s.taskId;
                }
                else if (action == "continue-task" ? streaming != "duplex" : action != "finish-task")
                {
                    fault = action + " is not expected in a " + streaming + " task";
                }
                if (fault != null)
                {
                    await s.Failed("InvalidParameter", fault);
                    streaming = null;
                    continue;
                }
                try
                {
                    if (action != "finish-task" && !string.IsNullOrWhiteSpace(text))
                    {
                        audioSeconds += await Speak(s, text, parameters, ++sentences, audioSeconds);
                        characters += text.Length;
                    }
                }
                catch (Exception e)
                {
                    await s.Failed("InternalError", "espeak-ng: " + e.Message);
                    streaming = null;
                    continue;
                }
                if (action == "finish-task" || streaming == "out")
                {
                    await s.Event("task-finished", new JsonObject { ["output"] = new JsonObject { ["sentence"] = new JsonObject() }, ["usage"] = new JsonObject { ["characters"] = characters } });
                    streaming = null;
                }
            }
            await s.Close();
        }

        /// <summary>
        /// Sends the text's audio, then its result-generated; returns the audio's length in seconds.
        /// </summary>
        private static async Task<double> Speak(TaskSocket s, string text, JsonObject parameters, int index, double begin)
        {
            int rate = StandInServices.Int(parameters["sample_rate"], 22050);
            byte[] pcm = await Espeak(text, parameters, rate);
            for (int i = 0; i < pcm.Length; i += audioChunk)
            {
                await s.Audio(pcm.AsSpan(i, Math.Min(audioChunk, pcm.Length - i)).ToArray());
            }
            double seconds = pcm.Length / 2.0 / rate;
            JsonObject sentence = new JsonObject { ["index"] = index, ["begin_time"] = (int)(begin * 1000), ["end_time"] = (int)((begin + seconds) * 1000) };
            await s.Event("result-generated", new JsonObject { ["output"] = new JsonObject { ["sentence"] = sentence }, ["usage"] = new JsonObject { ["characters"] = text.Length } });
            return seconds;
        }

        /// <summary>
        /// espeak-ng's speech of the text as s16le mono PCM at the given rate. Chinese text gets the
        /// cmn voice, other text en-us; volume (0-100), rate and pitch (1 = normal) are applied.
        /// </summary>
        private static async Task<byte[]> Espeak(string text, JsonObject parameters, int rate)
        {
            string voice = Regex.IsMatch(text, @"\p{IsCJKUnifiedIdeographs}") ? "cmn" : "en-us";
            int volume = Math.Clamp(StandInServices.Int(parameters["volume"], 50) * 2, 0, 200);
            int speed = Math.Clamp(StandInServices.Int(parameters["rate"], 1) * 175, 80, 450);
            int pitch = Math.Clamp(StandInServices.Int(parameters["pitch"], 1) * 50, 0, 99);
            ProcessStartInfo psi = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardInputEncoding = new UTF8Encoding(false) };
            foreach (string arg in new[] { "--stdout", "-v", voice, "-a", volume.ToString(), "-s", speed.ToString(), "-p", pitch.ToString() })
            {
                psi.ArgumentList.Add(arg);
            }
            using Process espeak = Process.Start(psi);
            await espeak.StandardInput.WriteAsync(text);
            espeak.StandardInput.Close();
            MemoryStream wav = new MemoryStream();
            await espeak.StandardOutput.BaseStream.CopyToAsync(wav);
            await espeak.WaitForExitAsync();
            byte[] b = wav.ToArray();
            // RIFF chunks after the 12-byte head: "fmt " holds the sample rate at +12, and "data"
            // runs to the end (espeak-ng --stdout leaves its size unset).
            int at = 12, from = 22050;
            while (at + 8 <= b.Length && Encoding.ASCII.GetString(b, at, 4) != "data")
            {
                if (Encoding.ASCII.GetString(b, at, 4) == "fmt ")
                {
                    from = BitConverter.ToInt32(b, at + 12);
                }
                at += 8 + BitConverter.ToInt32(b, at + 4);
            }
            if (at + 8 > b.Length || espeak.ExitCode != 0)
            {
                throw new InvalidOperationException("no audio (exit code " + espeak.ExitCode + ")");
            }
            short[] samples = new short[(b.Length - at - 8) / 2];
            Buffer.BlockCopy(b, at + 8, samples, 0, samples.Length * 2);
            samples = Resample(samples, from, rate);
            byte[] pcm = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
            return pcm;
        }

        /// <summary>
        /// Linear interpolation from one sample rate to another.
        /// </summary>
        private static short[] Resample(short[] samples, int from, int to)
        {
            if (from == to || samples.Length == 0)
            {
                return samples;
            }
            short[] result = new short[(int)((long)samples.Length * to / from)];
            for (int i = 0; i < result.Length; i++)
            {
                double x = (double)i * from / to;
                int j = (int)x, k = Math.Min(j + 1, samples.Length - 1);
                result[i] = (short)(samples[j] + (samples[k] - samples[j]) * (x - j));
            }
            return result;
        }

        /// <summary>
        /// run-task (task asr, format pcm, sample_rate 16000), binary PCM frames, finish-task with
        /// the same task_id. Answers task-started, a result-generated sentence for each utterance
        /// pocketsphinx recognises, then task-finished; task-failed for what is wrong.
        /// </summary>
        internal static async Task Asr(HttpContext c)
        {
            TaskSocket s = await TaskSocket.Accept(c);
            if (s == null)
            {
                return;
            }
            Process sphinx = null;
            Task reading = null;
            try
            {
                while (true)
                {
                    (WebSocketMessageType type, byte[] data) = await s.Receive();
                    if (type == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    JsonObject msg = TaskSocket.Instruction(type, data, out string action);
                    string taskId = StandInServices.Str(msg?["header"]?["task_id"]);
                    JsonNode parameters = msg?["payload"]?["parameters"];
                    string fault = null;
                    if (sphinx == null && taskId != null)
                    {
                        s.taskId = taskId;
                    }
                    if (type == WebSocketMessageType.Binary)
                    {
                        fault = sphinx == null ? "audio without a running task" : null;
                    }
                    else if (msg == null)
                    {
                        fault = "the message is not a JSON instruction with header.action";
                    }
                    else if (string.IsNullOrEmpty(taskId))
                    {
                        fault = "header.task_id is missing";
                    }
                    else if (action == "run-task" && sphinx == null)
                    {
                        // Only format pcm at sample_rate 16000 passes here, because
                        // pocketsphinx_continuous is started with -samprate 16000. DashScope's
                        // real-time recognition also accepts other audio formats and other rates,
                        // such as 8000 Hz.
                        fault = StandInServices.Str(msg["payload"]?["task"]) != "asr" ? "payload.task must be asr"
                            : StandInServices.Str(parameters?["format"]) != "pcm" ? "format must be pcm"
                            : StandInServices.Int(parameters?["sample_rate"], 0) != 16000 ? "sample_rate must be 16000" : null;
                    }
                    else if (sphinx == null)
                    {
                        fault = action + " without a running task";
                    }
                    else if (taskId != s.taskId)
                    {
                        fault = "task_id " + taskId + " is not the running task " + s.taskId;
                    }
                    else if (action != "finish-task")
                    {
                        fault = action + " is not expected in a running task";
                    }
                    try
                    {
                        if (fault != null)
                        {
                            await s.Failed("InvalidParameter", fault);
                            Stop(sphinx);
                            sphinx = null;
                        }
                        else if (type == WebSocketMessageType.Binary)
                        {
                            await sphinx.StandardInput.BaseStream.WriteAsync(data);
                            await sphinx.StandardInput.BaseStream.FlushAsync();
                        }
                        else if (action == "run-task")
                        {
                            ProcessStartInfo psi = new ProcessStartInfo("pocketsphinx_continuous") { RedirectStandardInput = true, RedirectStandardOutput = true };
                            foreach (string arg in new[] { "-infile", "/dev/stdin", "-samprate", "16000", "-logfn", "/dev/null" })
                            {
                                psi.ArgumentList.Add(arg);
                            }
                            sphinx = Process.Start(psi);
                            await s.Event("task-started");
                            reading = Recognise(sphinx, s);
                        }
                        else
                        {
                            sphinx.StandardInput.Close();
                            await reading;
                            await sphinx.WaitForExitAsync();
                            Stop(sphinx);
                            sphinx = null;
                            await s.Event("task-finished", new JsonObject { ["output"] = new JsonObject() });
                        }
                    }
                    catch (Exception e) when (e is IOException || e is System.ComponentModel.Win32Exception)
                    {
                        await s.Failed("InternalError", "pocketsphinx_continuous: " + e.Message);
                        Stop(sphinx);
                        sphinx = null;
                    }
                }
            }
            finally
            {
                Stop(sphinx);
            }
            await s.Close();
        }

        /// <summary>
        /// Each line pocketsphinx prints is one recognised utterance. The client records 20 s at
        /// most, so a sentence event stays well inside its 2048-byte read.
        /// </summary>
        private static async Task Recognise(Process sphinx, TaskSocket s)
        {
            int index = 0;
            string line;
            while ((line = await sphinx.StandardOutput.ReadLineAsync()) != null)
            {
                if (line.Trim() != "")
                {
                    // Each utterance goes out once, already final with sentence_end true and with
                    // no begin_time or end_time. DashScope's recognition also streams partial
                    // results of a sentence, with sentence_end false, before its final one.
                    JsonObject sentence = new JsonObject { ["index"] = index++, ["text"] = line.Trim(), ["sentence_end"] = true };
                    await s.Event("result-generated", new JsonObject { ["output"] = new JsonObject { ["sentence"] = sentence } });
                }
            }
        }

        private static void Stop(Process p)
        {
            try
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
            p?.Dispose();
        }
    }
}
