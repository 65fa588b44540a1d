/*
 * Finds or launches a separate text-to-speech executable, except on Android and WebGL, and sends
 * it text on background threads. Init attaches to a running process named "TTS" or starts the one
 * at XREnvironment.ttsExePath, then opens the mutex and aborts leftover sender threads. PlayText
 * calls Init, strips tags, and starts a new thread for the text. StateChanged fires when the
 * process is looked up again and whenever locked is set. Dispose kills the process and disposes
 * the mutex handle.
 */
namespace ZALRAZO.Unity.XR {
    using System;
    using System.Threading;
    using System.Diagnostics;
    using System.Collections.Generic;
    using UnityEngine;
    using ZALRAZO.Core;

    /// <summary>
    /// Drives a separate TTS process by writing text into the shared memory map "TTSmap" while
    /// holding the named mutex "ZALRAZO_TTS_Mutex".
    /// </summary>
    public static class TTS {
        public static event EmptyEvent StateChanged;

        static Mutex _mainMutex = null;
        static Process _ttsProcess = null;
        static List<Thread> _runningThreads = new List<Thread>();
        /// <summary>
        /// Starts true, so isReady stays false until some caller sets locked to false.
        /// </summary>
        static bool _locked = true;

        public static bool locked {
            get { return _locked; }

            set {
                _locked = value;
                try {
                    // Subscriber exceptions are logged, not thrown, so the new value stays set.
                    StateChanged?.Invoke();
                } catch (Exception e) {
                    LogException(e);
                }
            }
        }

        public static bool isReady => _ttsProcess != null && _ttsProcess.HasExited == false && !locked;

        public static void Init() {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WebGLPlayer) {
                if (_ttsProcess == null || _ttsProcess.HasExited == true) {
                    // Exceptions while inspecting a process, such as one that cannot be queried,
                    // are swallowed so the scan continues.
                    foreach (var process in Process.GetProcesses()) {
                        try {
                            if (process.HasExited == false && process.ProcessName == "TTS") {
                                _ttsProcess = process;
                                break;
                            }
                        } catch (Exception) {

                        }
                    }

                    if (_ttsProcess == null || _ttsProcess.HasExited == true) {
                        if (System.IO.File.Exists(XREnvironment.ttsExePath)) {
                            try {
                                var ttsInfo = new ProcessStartInfo(XREnvironment.ttsExePath);
                                ttsInfo.UseShellExecute = false;
                                ttsInfo.CreateNoWindow = true;
                                _ttsProcess = new Process { StartInfo = ttsInfo };
                                _ttsProcess.Start();
                            } catch (Exception e) {
                                _ttsProcess = null;
                                LogException(e);
                            }
                        }
                    }

                    // A subscriber exception here also clears _ttsProcess, so the next Init
                    // searches again.
                    try {
                        StateChanged?.Invoke();
                    } catch (Exception e) {
                        _ttsProcess = null;
                        LogException(e);
                    }
                }

                if (_ttsProcess != null && _ttsProcess.HasExited == false) {
                    // Reopened while a live process exists and the handle is missing, closed or
                    // invalid; TryOpenExisting finds the mutex only if some process has created
                    // it.
                    if (_mainMutex == null || _mainMutex.SafeWaitHandle.IsClosed == true || _mainMutex.SafeWaitHandle.IsInvalid == true) {
                        OpenMutex();
                    }
                }
                // Every Init aborts threads still waiting or writing. Because PlayText calls Init
                // first, a new request cancels unfinished ones.
                if (_runningThreads != null) {
                    for (int i = 0; i < _runningThreads.Count; i++) {
                        _runningThreads[i].Abort();
                    }
                    _runningThreads.Clear();
                }
            }
        }

        static void OpenMutex() {
            // On failure the out value is null, so PlayTextThreaded skips all work until a later
            // Init opens the mutex.
            if (Mutex.TryOpenExisting("ZALRAZO_TTS_Mutex", out _mainMutex) == false) {
                LogMessage("Unable to get the mutex !");
            }
        }

        public static void Dispose() {
            if (_ttsProcess != null && _ttsProcess.HasExited == false) {
                _ttsProcess.Kill();
            }
            _mainMutex?.Dispose();
            if (_runningThreads != null) {
                for (int i = 0; i < _runningThreads.Count; i++) {
                    _runningThreads[i].Abort();
                }
                _runningThreads.Clear();
            }
        }

        static string FormatText(string text) {
            // Deletes each <...> span non-greedily, e.g. "<b>Hi</b> there" becomes "Hi there".
            return System.Text.RegularExpressions.Regex.Replace(text, "(?<val>\\<.*?\\>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static void PlayText(string text, bool stopFirst) {
            if (string.IsNullOrEmpty(text) == false) {
                Init();
                if (_ttsProcess != null && _ttsProcess.HasExited == false) {
                    _runningThreads.RemoveAll(thread => thread.IsAlive == false);
                    text = FormatText(text);
                    var newThread = new Thread(() => PlayTextThreaded(text, stopFirst));
                    _runningThreads.Add(newThread);
                    newThread.Start();
                }
            }
        }

        static void PlayTextThreaded(string text, bool stopFirst) {
            if (_mainMutex != null) {
                if (stopFirst) {
                    // Sends "#stop#" through the same path without stopping again, then waits 500
                    // ms before queuing for the mutex with the real text.
                    PlayTextThreaded("#stop#", false);
                    Thread.Sleep(500);
                }

                bool owned = false;
                try {

                    // Blocks with no timeout until this thread owns the mutex.
                    owned = _mainMutex.WaitOne();

                    using (System.IO.MemoryMappedFiles.MemoryMappedFile mmFile = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting("TTSmap")) {
                        using (System.IO.MemoryMappedFiles.MemoryMappedViewStream stream = mmFile.CreateViewStream()) {
                            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
                            // BinaryWriter writes a 7-bit-encoded length prefix and then the UTF-8
                            // bytes at offset 0 of the view, e.g. "Hi" becomes 0x02 'H' 'i'.
                            writer.Write(text);
                        }
                    }
                } catch (ObjectDisposedException e) {
                    LogException(e);
                } catch (AbandonedMutexException e) {
                    // An abandoned mutex is still acquired by this thread, so owned is set for the
                    // release below; the text write is skipped because WaitOne threw.
                    owned = true;
                    LogException(e);
                } catch (InvalidOperationException e) {
                    LogException(e);
                } finally {
                    // Releases only when WaitOne acquired the mutex.
                    if (owned) {
                        _mainMutex.ReleaseMutex();
                    }
                }
            }
        }

        static void LogException(Exception ex) {
            UnityEngine.Debug.LogException(ex);
        }

        static void LogMessage(string message) {
            UnityEngine.Debug.Log(message);
        }
    }
}
