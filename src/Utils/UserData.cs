/*
 * Keeps one shared store of per-level best results, the replay samples recorded during the current
 * run, the count of unlocked level rows and the saved option flags, and moves them to and from
 * files in the game's storage container. Initialize must run before any other instance member,
 * since it creates the record list and the replay buffers that every other method reads. Gameplay
 * code feeds samples into the Add methods; Save then writes the results file and, for a level ID
 * other than -1, the replay, on a worker thread, while a static flag makes the Add methods drop
 * samples. Every file method first checks Blocks.StorageDevice and skips disk access when it is
 * null or disconnected, and OnDeviceChanged nulls that device when it finds it disconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Blocks.Assets;
using Blocks.Input;
using Blocks.States;

namespace Blocks.Utils
{
    /// <summary>
    /// Holds two kinds of state: the persistent per-level records in _data, mirrored to user.bin,
    /// and the in-memory _currentReplay, which lives only for the run being recorded until
    /// SaveReplay writes it to a .replay file.
    /// </summary>
    public class UserData
    {
        #region Constants (4)

        private const int SAMPLES_PER_SECOND = 5;
        /// <summary>
        /// Replay lists start with this capacity and grow by it in fixed steps, so a list never
        /// carries more than one chunk of unused slots.
        /// </summary>
        private const int DATA_CHUNK_SIZE = 300;
        private const int MAX_DATA_MINUTES = 10;
        /// <summary>
        /// Per-list cap on recorded samples; once a list holds 3000 entries its Add method returns
        /// without storing, so a long run keeps only its first 3000 samples of each kind.
        /// </summary>
        private const int MAX_DATA = 3000;

        #endregion Constants

        #region Enum (1)

        /// <summary>
        /// Stored as one byte per thruster sample in the replay file; SaveReplay casts to the byte
        /// base type and LoadReplay casts back from it, so changing the base type changes the file
        /// layout.
        /// </summary>
        public enum ReplayThrusterState : byte
        {
            NONE = 0x00,
            LEFT = 0x01,
            RIGHT = 0x02
        }

        #endregion Enum

        #region Fields (9)

        /// <summary>
        /// Created once when the type is first used; the private constructor leaves every field
        /// unset, so callers go through Instance and must call Initialize first.
        /// </summary>
        private static readonly UserData instance = new UserData();

        /// <summary>
        /// Holds the OnDeviceChanged delegate once Initialize has run; OnDeviceChanged removes this
        /// delegate from StorageDevice.DeviceChanged.
        /// </summary>
        public static EventHandler<EventArgs> DeviceChangedHandler;
        /// <summary>
        /// True only while SaveAsync runs on its worker thread; every Add method checks it and
        /// drops the sample, so the replay lists do not grow while SaveReplay walks them.
        /// </summary>
        private static bool _addDataLock = false;

        /// <summary>
        /// Best-result records, at most one per level ID as kept by UpdateData; searched linearly
        /// with exact float comparison of IDs.
        /// </summary>
        private List<UserDataEntry> _data;
        /// <summary>
        /// A struct held in a field, so _currentReplay.Reset() and the Add methods change the
        /// stored value in place; a copy taken elsewhere would have its own index counters but
        /// share the same six lists.
        /// </summary>
        private Replay _currentReplay;
        /// <summary>
        /// Exposed through RecordTimeInterval; Initialize sets it to 1/12 of a second, about
        /// 0.0833, and nothing else in this class changes it.
        /// </summary>
        private float _recordTimeInterval;
        /// <summary>
        /// SaveReplay writes nothing while this is false; ResetReplayData clears it, and outside
        /// code sets it through ReplayIsValid.
        /// </summary>
        private bool _replayIsValid;
        /// <summary>
        /// Level ID handed from Save to the worker thread; -1 means no replay is to be written, and
        /// SaveAsync sets it back to -1 after each run.
        /// </summary>
        private float _currentSaveLevelID;

        /// <summary>
        /// Number of five-level rows open from row 0 upward; IsLevelUnlocked compares row numbers
        /// against it. CalculateUnlockedRows never returns less than 2.
        /// </summary>
        private int _unlockedRows;

        #endregion Fields

        #region Structs (7)

        /// <summary>
        /// One saved result: a level ID, the best time seen for it and whether any recorded run was
        /// perfect; stored in user.bin as float, float, bool, 9 bytes per record.
        /// </summary>
        public struct UserDataEntry
        {
            #region Fields (3)

            public float ID;
            public float Time;
            public bool Perfection;

            #endregion Fields

            #region Constructors (1)

            public UserDataEntry(float id, float time, bool perfection)
            {
                ID = id;
                Time = time;
                Perfection = perfection;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Recorded samples for one run, one list per kind of event. Each list has a Current index
        /// that rises with every stored sample, equal to the list's count, and a chunk index that
        /// counts the 300-slot capacity steps the list has taken.
        /// </summary>
        public struct Replay
        {
            #region Fields (19)

            /// <summary>
            /// Capacity each list returns to on Reset; zero when the struct was made with new
            /// Replay(), in which case Reset substitutes DATA_CHUNK_SIZE.
            /// </summary>
            private int _chunkSize;
            public List<ReplayTransformData> TransformData;
            public List<ReplayThrusterData> ThrusterData;
            public List<ReplayCameraData> CameraData;
            public List<ReplaySoundData> PlatformSoundData;
            public List<ReplaySoundData> CrateSoundData;
            public List<ReplayExplosionData> ExplosionData;

            public int CurrentTransformIndex;
            public int CurrentThrusterIndex;
            public int CurrentCameraIndex;
            public int CurrentPlatformSoundIndex;
            public int CurrentCrateSoundIndex;
            public int CurrentExplosionIndex;

            public int TransformChunkIndex;
            public int ThrusterChunkIndex;
            public int CameraChunkIndex;
            public int PlatformSoundChunkIndex;
            public int CrateSoundChunkIndex;
            public int ExplosionChunkIndex;

            #endregion Fields

            #region Constructors (1)

            public Replay(int chunkSize)
            {
                _chunkSize = chunkSize;
                TransformData = new List<ReplayTransformData>(chunkSize);
                ThrusterData = new List<ReplayThrusterData>(chunkSize);
                CameraData = new List<ReplayCameraData>(chunkSize);
                PlatformSoundData = new List<ReplaySoundData>(chunkSize);
                CrateSoundData = new List<ReplaySoundData>(chunkSize);
                ExplosionData = new List<ReplayExplosionData>(chunkSize);

                CurrentTransformIndex = 0;
                CurrentThrusterIndex = 0;
                CurrentCameraIndex = 0;
                CurrentPlatformSoundIndex = 0;
                CurrentCrateSoundIndex = 0;
                CurrentExplosionIndex = 0;

                TransformChunkIndex = 0;
                ThrusterChunkIndex = 0;
                CameraChunkIndex = 0;
                PlatformSoundChunkIndex = 0;
                CrateSoundChunkIndex = 0;
                ExplosionChunkIndex = 0;
            }

            #endregion Constructors

            #region Methods (1)

            /// <summary>
            /// Empties all six lists and shrinks each back to one chunk of capacity, then zeroes
            /// every counter. Clear must come before each Capacity assignment, because
            /// List&lt;T&gt; rejects a capacity below its current Count. The lists must already
            /// exist: a Replay from new Replay() has null lists until they are assigned, as
            /// LoadReplay does.
            /// </summary>
            public void Reset()
            {
                // A default-made Replay has _chunkSize 0; without this the capacities below would
                // drop to 0 and the first Add would have to allocate from scratch.
                if (_chunkSize == 0)
                {
                    _chunkSize = DATA_CHUNK_SIZE;
                }
                TransformData.Clear();
                TransformData.Capacity = _chunkSize;
                ThrusterData.Clear();
                ThrusterData.Capacity = _chunkSize;
                CameraData.Clear();
                CameraData.Capacity = _chunkSize;
                PlatformSoundData.Clear();
                PlatformSoundData.Capacity = _chunkSize;
                CrateSoundData.Clear();
                CrateSoundData.Capacity = _chunkSize;
                ExplosionData.Clear();
                ExplosionData.Capacity = _chunkSize;

                CurrentTransformIndex = 0;
                CurrentThrusterIndex = 0;
                CurrentCameraIndex = 0;
                CurrentPlatformSoundIndex = 0;
                CurrentCrateSoundIndex = 0;
                CurrentExplosionIndex = 0;

                TransformChunkIndex = 0;
                ThrusterChunkIndex = 0;
                CameraChunkIndex = 0;
                PlatformSoundChunkIndex = 0;
                CrateSoundChunkIndex = 0;
                ExplosionChunkIndex = 0;
            }

            #endregion Methods
        }

        /// <summary>
        /// One transform sample: position and a single rotation value for both the crate and the
        /// platform; written to a replay as six floats, 24 bytes, in field order.
        /// </summary>
        public struct ReplayTransformData
        {
            #region Fields (6)

            public float CrateX;
            public float CrateY;
            public float CrateRotation;

            public float PlatformX;
            public float PlatformY;
            public float PlatformRotation;

            #endregion Fields

            #region Constructors (1)

            public ReplayTransformData(float cx, float cy, float cr, float px, float py, float pr)
            {
                CrateX = cx;
                CrateY = cy;
                CrateRotation = cr;

                PlatformX = px;
                PlatformY = py;
                PlatformRotation = pr;
            }

            #endregion Constructors
        }

        /// <summary>
        /// A thruster state with its time; 5 bytes in the replay file, the state byte then the
        /// float time.
        /// </summary>
        public struct ReplayThrusterData
        {
            #region Fields (2)

            public ReplayThrusterState State;
            public float Time;

            #endregion Fields

            #region Constructors (1)

            public ReplayThrusterData(ReplayThrusterState state, float time)
            {
                State = state;
                Time = time;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Camera intensity paired with its time; two floats, 8 bytes in the replay file.
        /// </summary>
        public struct ReplayCameraData
        {
            #region Fields (2)

            public float Intensity;
            public float Time;

            #endregion Fields

            #region Constructors (1)

            public ReplayCameraData(float intensity, float time)
            {
                Intensity = intensity;
                Time = time;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Shared by the platform and crate sound lists. The constructor takes velocity first, and
        /// the file stores velocity before time too, although the fields are declared the other way
        /// round.
        /// </summary>
        public struct ReplaySoundData
        {
            #region Fields (2)

            public float Time;
            public float Velocity;

            #endregion Fields

            #region Constructors (1)

            public ReplaySoundData(float velocity, float time)
            {
                Time = time;
                Velocity = velocity;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Block ID as a 32-bit int plus its time, 8 bytes in the replay file.
        /// </summary>
        public struct ReplayExplosionData
        {
            #region Fields (2)

            public int ExplosionBlockID;
            public float Time;

            #endregion Fields

            #region Constructors (1)

            public ReplayExplosionData(int blockID, float time)
            {
                ExplosionBlockID = blockID;
                Time = time;
            }

            #endregion Constructors
        }

        #endregion Structs

        #region Properties (4)

        /// <summary>
        /// Read-only outside; assigned by Initialize, UpdateData, CheckUnlockedRows, ClearData and
        /// OnDeviceChanged.
        /// </summary>
        public int UnlockedRows
        {
            get { return _unlockedRows; }
        }

        public float RecordTimeInterval
        {
            get { return _recordTimeInterval; }
        }

        /// <summary>
        /// Must be true when SaveAsync runs for the replay to be written; ResetReplayData sets it
        /// back to false.
        /// </summary>
        public bool ReplayIsValid
        {
            get { return _replayIsValid; }
            set { _replayIsValid = value; }
        }

        public static UserData Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Constructors (1)

        private UserData()
        {

        }

        #endregion Constructors

        #region Methods (27)

        /// <summary>
        /// Linear scan comparing IDs with exact float equality, so the ID must equal the stored
        /// value exactly; an empty cache returns false.
        /// </summary>
        public bool DataExists(float id)
        {
            for (int i = 0; i < _data.Count; i++)
            {
                if (_data[i].ID == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false both for a level with no record and for one whose runs were never perfect;
        /// call DataExists first to tell the two apart.
        /// </summary>
        public bool GetPerfection(float id)
        {
            for (int i = 0; i < _data.Count; i++)
            {
                if (_data[i].ID == id)
                {
                    return _data[i].Perfection;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when no record matches, which no real stored time can be confused with if
        /// times are non-negative.
        /// </summary>
        public float GetTime(float id)
        {
            for (int i = 0; i < _data.Count; i++)
            {
                if (_data[i].ID == id)
                {
                    return _data[i].Time;
                }
            }

            return -1;
        }

        /// <summary>
        /// Must run before any other instance method, since _data and the replay lists are created
        /// here; calling it again discards all cached records and recorded samples. Sets the
        /// starting state: two open rows, a 1/12 s record interval and an invalid replay.
        /// </summary>
        public void Initialize()
        {
            _addDataLock = false;
            _data = new List<UserDataEntry>();
            _currentReplay = new Replay(DATA_CHUNK_SIZE);
            _currentReplay.Reset();
            _recordTimeInterval = 1f / 12f;
            _replayIsValid = false;
            _unlockedRows = 2;

            UserData.DeviceChangedHandler = OnDeviceChanged;
        }

        /// <summary>
        /// Loads the data from the local file maintained on the device.
        /// </summary>
        public void LoadData()
        {
            // Clearing first means a missing or disconnected device leaves the cache empty rather
            // than holding records from an earlier load.
            _data.Clear();

            if (Blocks.StorageDevice == null)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    // user.bin is a flat run of 9-byte records with no header or count; the read
                    // loop below stops at end of stream.
                    string path = container.Path + "\\user.bin";
                    System.Console.WriteLine("Data Path: " + path);
                    if (File.Exists(path))
                    {
                        FileStream stream = null;
                        BinaryReader reader = null;

                        try
                        {
                            stream = File.Open(path, FileMode.Open);
                            reader = new BinaryReader(stream, Encoding.ASCII);

                            // Reads records until PeekChar reports end of stream. Each record goes
                            // through UpdateData, so a repeated ID merges into one entry with the
                            // lower time and sticky perfection, and _unlockedRows is recomputed
                            // after every record.
                            while (reader.PeekChar() != -1)
                            {
                                float id = reader.ReadSingle();
                                float time = reader.ReadSingle();
                                bool perfect = reader.ReadBoolean();

                                UpdateData(id, time, perfect);
                            }
                        }
                        catch (Exception e)
                        {
                            // A read error, such as a truncated final record, keeps the records
                            // already loaded before it.
                            System.Console.WriteLine("File IO Error: " + e.Message);
                        }
                        finally
                        {
                            if (stream != null)
                                stream.Close();
                            if (reader != null)
                                reader.Close();
                        }
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // there's only a small window of time between when the device is removed and when we can detect it.
                // swallow the exception if it happens
            }
        }

        /// <summary>
        /// Writes the cached data to the local file on the storage device.
        /// </summary>
        private void SaveLevelData()
        {
            // Rewrites the whole cache each time: FileMode.Create truncates any existing user.bin,
            // so the file always matches _data exactly. Runs on the worker thread started by Save.
            if (Blocks.StorageDevice == null)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    string path = container.Path + "\\user.bin";

                    FileStream stream = null;
                    BinaryWriter writer = null;

                    try
                    {
                        stream = File.Open(path, FileMode.Create);
                        writer = new BinaryWriter(stream, Encoding.ASCII);

                        // Field order must match the reads in LoadData: ID, Time, then Perfection,
                        // with no count or header. Two records, for example, produce an 18-byte
                        // file.
                        for (int i = 0; i < _data.Count; i++)
                        {
                            writer.Write(_data[i].ID);
                            writer.Write(_data[i].Time);
                            writer.Write(_data[i].Perfection);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("File IO Error: " + e.Message);
                        if (stream != null)
                            stream.Close();
                        if (writer != null)
                            writer.Close();
                    }
                    finally
                    {
                        if (stream != null)
                            stream.Close();
                        if (writer != null)
                            writer.Close();
                    }
                }
            }
            catch (InvalidOperationException e)
            {

            }
        }

        /// <summary>
        /// Writes the given replay to the local file on the storage device.
        /// The given replay will be named in the format 'levelid.replay'.
        /// </summary>
        /// <param name="levelID">The unique ID of the level the replay data is for.</param>
        private void SaveReplay(float levelID)
        {
            // Skips the write when there is no device or the run has not been marked valid through
            // ReplayIsValid.
            if (Blocks.StorageDevice == null || !_replayIsValid)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    // The level ID is cast to int for the file name, dropping any fraction: 12.7
                    // and 12.2 both map to 12.replay.
                    string path = container.Path + "\\" + ((int)levelID) + ".replay";

                    FileStream stream = null;
                    BinaryWriter writer = null;

                    try
                    {
                        stream = File.Open(path, FileMode.Create);
                        writer = new BinaryWriter(stream, Encoding.ASCII);

                        // Layout is six sections in the order transform, thruster, camera,
                        // platform sound, crate sound, explosion; each is an Int32 count followed
                        // by that many records. LoadReplay reads the same order, so any change
                        // here needs the matching change there.
                        writer.Write(_currentReplay.TransformData.Count);
                        for (int i = 0; i < _currentReplay.TransformData.Count; i++)
                        {
                            writer.Write(_currentReplay.TransformData[i].CrateX);
                            writer.Write(_currentReplay.TransformData[i].CrateY);
                            writer.Write(_currentReplay.TransformData[i].CrateRotation);
                            writer.Write(_currentReplay.TransformData[i].PlatformX);
                            writer.Write(_currentReplay.TransformData[i].PlatformY);
                            writer.Write(_currentReplay.TransformData[i].PlatformRotation);
                        }

                        writer.Write(_currentReplay.ThrusterData.Count);
                        for (int i = 0; i < _currentReplay.ThrusterData.Count; i++)
                        {
                            // The enum is narrowed to its byte value, making each thruster record
                            // 5 bytes.
                            writer.Write((byte)_currentReplay.ThrusterData[i].State);
                            writer.Write(_currentReplay.ThrusterData[i].Time);
                        }

                        writer.Write(_currentReplay.CameraData.Count);
                        for (int i = 0; i < _currentReplay.CameraData.Count; i++)
                        {
                            writer.Write(_currentReplay.CameraData[i].Intensity);
                            writer.Write(_currentReplay.CameraData[i].Time);
                        }

                        writer.Write(_currentReplay.PlatformSoundData.Count);
                        for (int i = 0; i < _currentReplay.PlatformSoundData.Count; i++)
                        {
                            writer.Write(_currentReplay.PlatformSoundData[i].Velocity);
                            writer.Write(_currentReplay.PlatformSoundData[i].Time);
                        }

                        writer.Write(_currentReplay.CrateSoundData.Count);
                        for (int i = 0; i < _currentReplay.CrateSoundData.Count; i++)
                        {
                            writer.Write(_currentReplay.CrateSoundData[i].Velocity);
                            writer.Write(_currentReplay.CrateSoundData[i].Time);
                        }

                        writer.Write(_currentReplay.ExplosionData.Count);
                        for (int i = 0; i < _currentReplay.ExplosionData.Count; i++)
                        {
                            writer.Write(_currentReplay.ExplosionData[i].ExplosionBlockID);
                            writer.Write(_currentReplay.ExplosionData[i].Time);
                        }

                        // Reached only after every section was written without an exception, so a
                        // write that throws part-way leaves the level's flag as it was.
                        AssetManager.Instance.GetLevelById((int)levelID).ReplayExists = true;
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("File IO Error: " + e.Message);
                    }
                    finally
                    {
                        if (stream != null)
                            stream.Close();
                        if (writer != null)
                            writer.Close();
                    }
                }
            }
            catch (InvalidOperationException e)
            {

            }
        }

        /// <summary>
        /// Reads a replay written by SaveReplay into a fresh Replay with zeroed counters and
        /// _chunkSize 0. Returns false for no connected device, no file for the level or a read
        /// error; after a missing device the lists are still null, and after a read error they keep
        /// whatever sections were read before the failure.
        /// </summary>
        public bool LoadReplay(float levelID, out Replay replay)
        {
            replay = new Replay();

            if (Blocks.StorageDevice == null)
            {
                return false;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return false;
            }

            // The lists are made here rather than through the Replay constructor, so they start at
            // the default List<T> capacity and grow by its own rules.
            replay.TransformData = new List<ReplayTransformData>();
            replay.ThrusterData = new List<ReplayThrusterData>();
            replay.CameraData = new List<ReplayCameraData>();
            replay.PlatformSoundData = new List<ReplaySoundData>();
            replay.CrateSoundData = new List<ReplaySoundData>();
            replay.ExplosionData = new List<ReplayExplosionData>();

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    // Same int-truncated file name as SaveReplay, so a fractional ID finds the
                    // file of its integer part.
                    string path = container.Path + "\\" + ((int)levelID) + ".replay";
                    if (!File.Exists(path))
                    {
                        return false;
                    }

                    FileStream stream = null;
                    BinaryReader reader = null;

                    try
                    {
                        stream = File.Open(path, FileMode.Open);
                        reader = new BinaryReader(stream, Encoding.ASCII);

                        // Each section starts with its Int32 record count; a count larger than the
                        // bytes left ends in EndOfStreamException, caught below.
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplayTransformData data = new ReplayTransformData();
                            data.CrateX = reader.ReadSingle();
                            data.CrateY = reader.ReadSingle();
                            data.CrateRotation = reader.ReadSingle();
                            data.PlatformX = reader.ReadSingle();
                            data.PlatformY = reader.ReadSingle();
                            data.PlatformRotation = reader.ReadSingle();
                            replay.TransformData.Add(data);
                        }

                        count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplayThrusterData data = new ReplayThrusterData();
                            // The byte cast reverses the narrowing done in SaveReplay.
                            data.State = (ReplayThrusterState)reader.ReadByte();
                            data.Time = reader.ReadSingle();
                            replay.ThrusterData.Add(data);
                        }

                        count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplayCameraData data = new ReplayCameraData();
                            data.Intensity = reader.ReadSingle();
                            data.Time = reader.ReadSingle();
                            replay.CameraData.Add(data);
                        }

                        count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplaySoundData data = new ReplaySoundData();
                            // Velocity is read before time, matching the write order rather than
                            // the field order.
                            data.Velocity = reader.ReadSingle();
                            data.Time = reader.ReadSingle();
                            replay.PlatformSoundData.Add(data);
                        }

                        count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplaySoundData data = new ReplaySoundData();
                            data.Velocity = reader.ReadSingle();
                            data.Time = reader.ReadSingle();
                            replay.CrateSoundData.Add(data);
                        }

                        count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            ReplayExplosionData data = new ReplayExplosionData();
                            data.ExplosionBlockID = reader.ReadInt32();
                            data.Time = reader.ReadSingle();
                            replay.ExplosionData.Add(data);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Error loading replay: " + e.Message);
                        if (stream != null)
                            stream.Close();
                        if (reader != null)
                            reader.Close();
                        // The finally block still runs after this return and closes the stream
                        // again.
                        return false;
                    }
                    finally
                    {
                        if (stream != null)
                            stream.Close();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            catch (InvalidOperationException e)
            {

            }
            return true;
        }

        /// <summary>
        /// Refreshes every level's ReplayExists flag from whether its .replay file is present; with
        /// no usable device, or if the container cannot be opened, every flag is set to false
        /// instead.
        /// </summary>
        public void CheckForExistingReplays()
        {
            if (Blocks.StorageDevice == null)
            {
                AssumeNoReplays();
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                AssumeNoReplays();
                return;
            }
            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    foreach (BlocksExternalLibrary.Level.LevelDefinition level in AssetManager.Instance.LevelsInOrder)
                    {
                        // Name built the same way as in SaveReplay, from the level UID cast to
                        // int.
                        string path = container.Path + "\\" + ((int)level.UID) + ".replay";
                        level.ReplayExists = File.Exists(path);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                AssumeNoReplays();
            }
        }

        /// <summary>
        /// Sets ReplayExists to false on every level in LevelsInOrder without touching the disk.
        /// </summary>
        public void AssumeNoReplays()
        {
            foreach (BlocksExternalLibrary.Level.LevelDefinition level in AssetManager.Instance.LevelsInOrder)
            {
                level.ReplayExists = false;
            }
        }

        /// <summary>
        /// Returns at once and does the disk work on a new thread; pass -1 to save only the results
        /// file. The level ID travels through _currentSaveLevelID, which the worker reads when it
        /// runs.
        /// </summary>
        public void Save(float levelID)
        {
            _currentSaveLevelID = levelID;
            Thread thread = new Thread(SaveAsync);
            thread.Start();
        }

        private void SaveAsync()
        {
            // Raised before any writing so samples stop being added while the lists are written,
            // and lowered again once both writes return.
            _addDataLock = true;
            SaveLevelData();

            if (_currentSaveLevelID != -1)
            {
                SaveReplay(_currentSaveLevelID);
            }
            // Reset so a later run of this method writes no replay unless Save supplies a new ID.
            _currentSaveLevelID = -1;

            _addDataLock = false;
        }

        /// <summary>
        /// Writes five bools in fixed order: ghost block, post-processing, music on, sound on,
        /// inverted controls. Volumes are reduced to on or off, so a music volume of 0.5 is saved
        /// as true and comes back from LoadOptions as 1.
        /// </summary>
        public void SaveOptions()
        {
            if (Blocks.StorageDevice == null)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    string path = container.Path + "\\options.bin";

                    FileStream stream = null;
                    BinaryWriter writer = null;

                    try
                    {
                        stream = File.Open(path, FileMode.Create);
                        writer = new BinaryWriter(stream, Encoding.ASCII);

                        writer.Write(Blocks.GhostBlock);
                        writer.Write(Blocks.PostProcessEnabled);
                        writer.Write(Blocks.MusicVolume == 0f ? false : true);
                        writer.Write(Blocks.SoundVolume == 0f ? false : true);
                        writer.Write(Blocks.InvertControls);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Error saving options: " + e.Message);
                    }
                    finally
                    {
                        if (stream != null)
                            stream.Close();
                        if (writer != null)
                            writer.Close();
                    }
                }
            }
            catch (InvalidOperationException e)
            {

            }
        }

        /// <summary>
        /// Reads options.bin in the order SaveOptions writes it. A missing device, a missing file
        /// or a read error returns before the assignments at the end, leaving the current settings
        /// unchanged.
        /// </summary>
        public void LoadOptions()
        {
            if (Blocks.StorageDevice == null)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            bool ghostBlock = false;
            bool postProcess = false;
            bool music = false;
            bool sound = false;
            bool invertControls = false;

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    string path = container.Path + "\\options.bin";

                    if (!File.Exists(path))
                    {
                        return;
                    }
                    FileStream stream = null;
                    BinaryReader reader = null;

                    try
                    {
                        stream = File.Open(path, FileMode.Open);
                        reader = new BinaryReader(stream, Encoding.ASCII);

                        ghostBlock = reader.ReadBoolean();
                        postProcess = reader.ReadBoolean();
                        music = reader.ReadBoolean();
                        sound = reader.ReadBoolean();
                        invertControls = reader.ReadBoolean();
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Error loading options: " + e.Message);
                        if (stream != null)
                            stream.Close();
                        if (reader != null)
                            reader.Close();
                        return;
                    }
                    finally
                    {
                        if (stream != null)
                            stream.Close();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            catch (InvalidOperationException e)
            {

            }
            // Applied after the reads; each music and sound flag becomes full volume 1 or silence
            // 0.
            Blocks.GhostBlock = ghostBlock;
            Blocks.PostProcessEnabled = postProcess;
            Blocks.MusicVolume = music ? 1f : 0f;
            Blocks.SoundVolume = sound ? 1f : 0f;
            Blocks.InvertControls = invertControls;
        }

        /// <summary>
        /// Updates data in the cache with new info. Cache data will only be updated if the new
        /// data has a faster time than what's already in the cache.
        /// </summary>
        /// <param name="id">The ID of the data we're trying to update.</param>
        /// <param name="time">The time of the track we just completed.</param>
        /// <param name="perfection">Whether or not the last run was perfect.</param>
        public bool UpdateData(float id, float time, bool perfection)
        {
            // Finds the first entry with this ID; -1 means the level has no record yet.
            int index = -1;
            for (int i = 0; i < _data.Count; i++)
            {
                if (_data[i].ID == id)
                {
                    index = i;
                    break;
                }
            }

            // Row count before the change, kept to report whether this result opened a new row.
            int unlockedRows = _unlockedRows;

            if (index >= 0)
            {
                // UserDataEntry is a struct, so the entry is copied out, changed and written back;
                // assigning to _data[index].Time directly would not compile.
                UserDataEntry entry = _data[index];
                // Keeps the lower time: a stored 42.5 and a new 40.1 give 40.1, while a new 45.0
                // leaves 42.5.
                entry.Time = (time < entry.Time) ? time : entry.Time;
                // Perfection only moves from false to true; a later imperfect run never clears it.
                entry.Perfection = (perfection) ? perfection : entry.Perfection;
                _data[index] = entry;
            }
            else
            {
                UserDataEntry entry = new UserDataEntry(id, time, perfection);
                _data.Add(entry);
            }

            _unlockedRows = CalculateUnlockedRows();

            // True means this call raised the count, for example from 3 to 4 rows; LoadData
            // ignores the result.
            if (_unlockedRows > unlockedRows)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculates unlocked levels based on 4/5s performance in bucket n-1
        /// </summary>
        public void CheckUnlockedRows()
        {
            // Refreshes the row count from the current cache without adding a record.
            _unlockedRows = CalculateUnlockedRows();
        }

        /// <summary>
        /// Counts rows open from the cached records. The count starts at 2, and every bucket of
        /// five levels from bucket 1 on that has at least four recorded levels adds one. Buckets
        /// count independently, so four completions in bucket 2 add a row even when bucket 1 has
        /// none. With 20 levels the loop visits buckets 1 to 3, only indices 5 to 14 can count, and
        /// the result ranges from 2 to 4.
        /// </summary>
        private int CalculateUnlockedRows()
        {
            int unlocked = 2;

            int level;
            int nCompleted;

            // The bound is the number of rows, ceil(NumLevels / 5), so a final partial row is
            // still visited; with zero levels the loop does not run and the result is 2.
            for (int bucket = 1; bucket < Math.Ceiling((double)AssetManager.Instance.NumLevels / 5); bucket ++)
            {
                nCompleted = 0;
                for (int i = 0; i < 5; i++)
                {
                    level = 5 * bucket + i;

                    // A level index is counted only when it is below the last row, which has no
                    // row after it to open. With 23 levels indices 5 to 19 can count, so bucket 3
                    // can open the last row and bucket 4 counts none.
                    if (level < 5 * ((AssetManager.Instance.NumLevels - 1) / 5) && level < AssetManager.Instance.NumLevels && DataExists(AssetManager.Instance.LevelsInOrder[level].UID))
                    {
                        nCompleted ++;
                    }
                }

                // Four of five is enough, so one level per row may be left undone.
                if (nCompleted >= 4)
                {
                    unlocked ++;
                }
            }

            return unlocked;
        }

        /// <summary>
        /// The row is the index divided by 5, rounded down: index 12 is row 2, open once
        /// _unlockedRows is at least 3.
        /// </summary>
        public bool IsLevelUnlocked(int levelIndex)
        {
            int rowIndex = (int)Math.Floor((double)levelIndex / 5);

            if (rowIndex < _unlockedRows)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the data cache and local data file.
        /// Also clears data from any existing replays.
        /// </summary>
        public void ClearData()
        {
            // Shows a warning when a device was chosen but is now disconnected; the in-memory
            // records below are cleared either way.
            if (Blocks.StorageDevice != null && !Blocks.StorageDevice.IsConnected)
            {
                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(InputManager.Instance.PlayerIndex, "Warning!", "The storage device has been removed. Your data can not be cleared. Only local data will be cleared.", new string[] { "Return to game" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning, null, null);
            }

            // The cache is emptied on every path, including when no device is set.
            _data.Clear();

            if (Blocks.StorageDevice == null)
            {
                return;
            }
            if (!Blocks.StorageDevice.IsConnected)
            {
                return;
            }

            try
            {
                using (StorageContainer container = Blocks.StorageDevice.OpenContainer(Blocks.GameTitle))
                {
                    string path = container.Path + "\\user.bin";

                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch (System.Exception saveError)
                        {
                            Console.WriteLine("Error deleting user data file: " + saveError.Message);
                        }
                    }

                    // Each level's flag is cleared before its delete is tried, so a failed delete
                    // still leaves ReplayExists false.
                    foreach (BlocksExternalLibrary.Level.LevelDefinition level in AssetManager.Instance.LevelsInOrder)
                    {
                        level.ReplayExists = false;
                        string replayPath = container.Path + "\\" + ((int)level.UID) + ".replay";
                        if (File.Exists(replayPath))
                        {
                            try
                            {
                                File.Delete(replayPath);
                            }
                            catch (System.Exception saveError)
                            {
                                Console.WriteLine("Error deleting replay for level " + level.Title + ": " + saveError.Message);
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // there's only a small window of time between when the device is removed and when we can detect it.
                // swallow the exception if it happens
            }

            // With the cache now empty this yields the minimum of 2 rows.
            _unlockedRows = CalculateUnlockedRows();
        }

        /// <summary>
        /// Stores one transform sample, reducing each rotation Matrix to the single float that
        /// Utilities.GetAngleOfRotationMatrix returns for it. Dropped when the list already holds
        /// MAX_DATA samples or a save is running.
        /// </summary>
        public void AddReplayTransformData(float cx, float cy, Matrix cr, float px, float py, Matrix pr)
        {
            if (_currentReplay.TransformData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }
            ReplayTransformData data = new ReplayTransformData(cx, cy, Utilities.GetAngleOfRotationMatrix(cr), px, py, Utilities.GetAngleOfRotationMatrix(pr));
            _currentReplay.TransformData.Add(data);
            _currentReplay.CurrentTransformIndex++;

            // Grows capacity by one chunk each time the count reaches the current chunk's end:
            // after the 300th sample capacity goes from 300 to 600 and the chunk index to 1, after
            // the 600th to 900. Raising it here keeps List<T> from doubling on the next Add.
            if (_currentReplay.TransformData.Count >= (_currentReplay.TransformChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.TransformData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.TransformChunkIndex++;
            }
        }

        /// <summary>
        /// Same cap, save flag and chunk growth as AddReplayTransformData, applied to thruster
        /// samples.
        /// </summary>
        public void AddReplayThrusterData(ReplayThrusterState state, float time)
        {
            if (_currentReplay.ThrusterData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }

            ReplayThrusterData data = new ReplayThrusterData(state, time);
            _currentReplay.ThrusterData.Add(data);
            _currentReplay.CurrentThrusterIndex++;

            if (_currentReplay.ThrusterData.Count >= (_currentReplay.ThrusterChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.ThrusterData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.ThrusterChunkIndex++;
            }
        }

        /// <summary>
        /// Same cap, save flag and chunk growth as the other Add methods, applied to camera
        /// samples.
        /// </summary>
        public void AddReplayCameraData(float intensity, float time)
        {
            if (_currentReplay.CameraData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }

            ReplayCameraData data = new ReplayCameraData(intensity, time);
            _currentReplay.CameraData.Add(data);
            _currentReplay.CurrentCameraIndex++;

            if (_currentReplay.CameraData.Count >= (_currentReplay.CameraChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.CameraData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.CameraChunkIndex++;
            }
        }

        /// <summary>
        /// Same pattern for platform sound samples, each stored as velocity and time.
        /// </summary>
        public void AddPlatformSoundData(float velocity, float time)
        {
            if (_currentReplay.PlatformSoundData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }

            ReplaySoundData data = new ReplaySoundData(velocity, time);
            _currentReplay.PlatformSoundData.Add(data);
            _currentReplay.CurrentPlatformSoundIndex++;

            if (_currentReplay.PlatformSoundData.Count >= (_currentReplay.PlatformSoundChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.PlatformSoundData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.PlatformSoundChunkIndex++;
            }
        }

        /// <summary>
        /// Same pattern for crate sound samples, kept in a list of their own.
        /// </summary>
        public void AddCrateSoundData(float velocity, float time)
        {
            if (_currentReplay.CrateSoundData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }

            ReplaySoundData data = new ReplaySoundData(velocity, time);
            _currentReplay.CrateSoundData.Add(data);
            _currentReplay.CurrentCrateSoundIndex++;

            if (_currentReplay.CrateSoundData.Count >= (_currentReplay.CrateSoundChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.CrateSoundData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.CrateSoundChunkIndex++;
            }
        }

        /// <summary>
        /// Same pattern for explosion samples, keyed by block ID.
        /// </summary>
        public void AddExplosionData(int blockId, float time)
        {
            if (_currentReplay.ExplosionData.Count >= MAX_DATA || _addDataLock)
            {
                return;
            }

            ReplayExplosionData data = new ReplayExplosionData(blockId, time);
            _currentReplay.ExplosionData.Add(data);
            _currentReplay.CurrentExplosionIndex++;

            if (_currentReplay.ExplosionData.Count >= (_currentReplay.ExplosionChunkIndex + 1) * DATA_CHUNK_SIZE)
            {
                _currentReplay.ExplosionData.Capacity += DATA_CHUNK_SIZE;
                _currentReplay.ExplosionChunkIndex++;
            }
        }

        /// <summary>
        /// Empties the recording for a new run and marks it invalid, so a Save before ReplayIsValid
        /// is set again writes no replay.
        /// </summary>
        public void ResetReplayData()
        {
            _currentReplay.Reset();
            _replayIsValid = false;
        }

        /// <summary>
        /// Handles a storage device change. Acts only when a device had been chosen, it is now
        /// disconnected and the Guide is not showing, since BeginShowMessageBox cannot open while
        /// the Guide is visible.
        /// </summary>
        public void OnDeviceChanged(object sender, EventArgs args)
        {
            if (Blocks.StorageDevice != null && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible && !Blocks.StorageDevice.IsConnected)
            {
                // The code below relies on the state named Menu being a MenuState.
                MenuState mainMenu = StateManager.Instance.GetState("Menu") as MenuState;

                string warningMessage = "The storage device has been removed. Your progress will no longer be saved.";
                // The extra hint about choosing a new device is added only when the menu is
                // neither active nor visible.
                if (!mainMenu.Active && !mainMenu.Visible)
                {
                    warningMessage += "\n\nReturn to the Main Menu to select a new device and re-enable saving.";
                }

                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(InputManager.Instance.PlayerIndex, "Warning!",
                    warningMessage, new string[] { "Return to game" }, 0, Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Warning,
                    null, null);

                // Drops the device mapping of the first signed-in gamer whose PlayerIndex matches
                // the active player.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                    {
                        mainMenu.StorageDeviceMap.Remove(gamer);
                        break;
                    }
                }

                // Replay flags go false and rows are recomputed from the cached records, which are
                // kept, so rows earned from loaded records stay open.
                AssumeNoReplays();
                _unlockedRows = CalculateUnlockedRows();
                // With the device null, every file method in this class skips disk access until a
                // new device is set.
                Blocks.StorageDevice = null;
                // Removes this handler using the delegate Initialize stored, so later device
                // changes no longer reach it.
                StorageDevice.DeviceChanged -= UserData.DeviceChangedHandler;

                // If the clear-data screen is active, it is sent back to the main menu.
                if (StateManager.Instance.GetState("ClearData").Active)
                {
                    (StateManager.Instance.GetState("ClearData") as ClearDataState).ReturnToMainMenu();
                }
            }
        }

        #endregion Methods
    }
}
