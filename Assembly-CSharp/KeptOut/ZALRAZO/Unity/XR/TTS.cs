/*
 * Drives an external text-to-speech process from Unity through a named mutex and a shared memory
 * map. Init finds a running process called TTS or starts the executable at
 * XREnvironment.ttsExePath, raises StateChanged and opens the mutex. PlayText strips markup tags
 * and hands the text to a new thread, which takes the mutex and writes the text into the memory
 * map TTSmap. Nothing is written unless Init has a live process and the mutex, and isReady also
 * requires locked to be false. Dispose kills the process, disposes the mutex and aborts the worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text.RegularExpressions;
using System.Threading;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public static class TTS {
        #region Members
        private static Mutex _mainMutex = null;

        private static Process _ttsProcess = null;

        /// <summary>
        /// Worker threads started by PlayText; Init and Dispose abort them and clear the list.
        /// </summary>
        private static List<Thread> _runningThreads = new List<Thread>();
        #endregion

        #region Properties
        /// <summary>
        /// Starts true, so isReady stays false until a caller sets locked to false.
        /// </summary>
        static bool _locked = true;
        public static bool locked {
            get {
                return _locked;
            }
            // StateChanged fires on every assignment, even when the value is unchanged. A throwing
            // handler is logged and does not undo the assignment.
            set {
                _locked = value;
                try {
                    StateChanged?.Invoke();
                } catch(Exception ex) {
                    LogException(ex);
                }
            }
        }

        public static event EmptyEvent StateChanged;

        public static bool isReady {
            get {
                return _ttsProcess != null && !_ttsProcess.HasExited && !locked;
            }
        }
        #endregion

        #region Management
        public static void Init() {
            // Searching and starting run only when there is no live process; a running process
            // with the right name is used before a new one is launched.
            if(_ttsProcess == null || _ttsProcess.HasExited) {
                Process[] processs = Process.GetProcesses();
                foreach(Process process in processs) {
                    if(process.ProcessName == "TTS") {
                        _ttsProcess = process;
                        break;
                    }
                }

                if(_ttsProcess == null || _ttsProcess.HasExited) {
                    if(File.Exists(XREnvironment.ttsExePath)) {
                        try {
                            ProcessStartInfo startInfo = new ProcessStartInfo(XREnvironment.ttsExePath);
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            _ttsProcess = new Process();
                            _ttsProcess.StartInfo = startInfo;
                            _ttsProcess.Start();
                        } catch(Exception ex) {
                            _ttsProcess = null;
                            LogException(ex);
                        }
                    } 
                }

                // If a StateChanged handler throws, the process reference is dropped, so isReady
                // turns false and the next Init searches again.
                try {
                    StateChanged?.Invoke();
                } catch(Exception ex) {
                    _ttsProcess = null;
                    LogException(ex);
                }
            }

            if(_ttsProcess != null && !_ttsProcess.HasExited) {
                // The mutex is opened again after Dispose or whenever its handle is closed or
                // invalid.
                if(_mainMutex == null || _mainMutex.SafeWaitHandle.IsClosed || _mainMutex.SafeWaitHandle.IsInvalid) {
                    OpenMutex();
                }
            }

            // Every Init aborts all tracked worker threads, and PlayText calls Init first, so each
            // PlayText call aborts the threads left by earlier calls.
            if(_runningThreads != null) {
                for(int i = 0; i < _runningThreads.Count; i++) {
                    _runningThreads[i].Abort();
                }
                _runningThreads.Clear();
            }
        }

        private static void OpenMutex() {
            // Opens a mutex that the TTS process must already have created under this name;
            // nothing is created here. On failure _mainMutex stays null and PlayTextThreaded does
            // nothing.
            if(!Mutex.TryOpenExisting("ZALRAZO_TTS_Mutex", out _mainMutex)) {
                LogMessage("Unable to get the mutex !");
            }
        }

        public static void Dispose() {
            if(_ttsProcess != null && !_ttsProcess.HasExited) {
                _ttsProcess.Kill();
            }

            if(_mainMutex != null) {
                _mainMutex.Dispose();
            }

            if(_runningThreads != null) {
                for(int i = 0; i < _runningThreads.Count; i++) {
                    _runningThreads[i].Abort();
                }
                _runningThreads.Clear();
            }
        }

        static string FormatText(string text) {
            // Removes every <...> tag and matches each one as short as possible: "<b>Hi</b> there"
            // becomes "Hi there".
            return Regex.Replace(text, @"(?<val>\<.*?\>)", String.Empty, RegexOptions.IgnoreCase);
        }
        #endregion

        #region Play
        public static void PlayText(string text, bool stopFirst) {
            if(string.IsNullOrEmpty(text)) {
                return;
            }

            Init();

            if(_ttsProcess != null && !_ttsProcess.HasExited) {

                // Dead threads are removed from the back so that removals don't shift indices
                // still to be visited.
                for(int i = _runningThreads.Count - 1; i >= 0; i--) {
                    if(!_runningThreads[i].IsAlive) {
                        _runningThreads.RemoveAt(i);
                    }
                }

                text = FormatText(text);
                 
                // The lambda captures the formatted text and the stopFirst flag for the worker.
                Thread newThread = new Thread(new ThreadStart(delegate () { PlayTextThreaded(text, stopFirst); }));
                _runningThreads.Add(newThread);
                newThread.Start();
            }
        }

        private static void PlayTextThreaded(string text, bool stopFirst) {
            if(_mainMutex != null) {
                // A stop request is written first as its own message, and the thread waits 500 ms
                // before it writes the new text.
                if(stopFirst) {
                    PlayTextThreaded("#stop#", false);
                    Thread.Sleep(500);
                }
               
                bool owned = false;
                try {
                    owned = _mainMutex.WaitOne();

                    // BinaryWriter.Write(string) writes a length prefix and then the UTF-8 bytes
                    // from the start of the view, so each message overwrites the previous one from
                    // offset 0.
                    using(MemoryMappedFile mmf = MemoryMappedFile.OpenExisting("TTSmap")) {
                        using(MemoryMappedViewStream viewstream = mmf.CreateViewStream()) {
                            BinaryWriter writer = new BinaryWriter(viewstream);
                            writer.Write(text);
                        }
                    }
                } catch(ObjectDisposedException odEx) {
                    LogException(odEx);
                } catch(AbandonedMutexException amEx) {
                    // WaitOne throws this when a previous owner ended without releasing the mutex.
                    // The mutex is still acquired, so it must be released in finally.
                    owned = true;
                    LogException(amEx);
                } catch(InvalidOperationException ioEx) {
                    LogException(ioEx);
                } finally {
                    if(owned) {
                        _mainMutex.ReleaseMutex();
                    }
                }
            }
        }
        #endregion

        private static void LogException(Exception ex) {
            UnityEngine.Debug.LogException(ex);
        }

        private static void LogMessage(string message) {
            UnityEngine.Debug.Log(message);
        }
    }
}
