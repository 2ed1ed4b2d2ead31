/*
 * Stores a byte payload under a base name in the keychain, in files under the persistent data
 * path, or both. Each save can LZMA-compress the payload, XOR it with a repeating key, and write a
 * salted SHA-1 signature that Load checks. Saves rotate through CycleCount slots: SaveWorker
 * writes to the next slot and records it as current only after every write has succeeded. If a
 * save fails, Load still reads the last complete slot. The Save overloads start a thread that
 * routes XML or string input into SaveWorker, and both loading and saving run under mLock.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using SevenZip.Compression.LZMA;
using UnityEngine;

public class FSaveFile {
  /// <summary>
  /// Number of rotating slots. Positions run from 0 to CycleCount-1, and slot 0 uses the bare base
  /// name.
  /// </summary>
  protected const byte CycleCount = 3;

  public static string PersistentDataPath;

  /// <summary>
  /// Shared base bytes. Each instance clones them in the constructor and mixes in its own salt or
  /// name.
  /// </summary>
  private static byte[] cSalt = Encoding.ASCII.GetBytes(@"SALT_PLACEHOLDER_0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000=");
  private static byte[] cXor = Encoding.ASCII.GetBytes(@"XOR_KEY_PLACEHOLDER_000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000=");

  protected byte[] mSalt;
  protected byte[] mXor;

  protected string mBaseName;
  protected string mName;
  protected string mCycleFilename;
  protected string mFileName;
  protected string mBinFileName;
  protected string mSignatureFileName;

  /// <summary>
  /// Set by Load, and cleared to null when decompression fails.
  /// </summary>
  protected MemoryStream mDataStream;

  /// <summary>
  /// Slot read by DetermineCyclePosition and advanced only by SaveCyclePosition, once a save has
  /// fully succeeded.
  /// </summary>
  protected byte mCyclePosition;

  protected bool mSaveInProgress;
  protected bool mCompress = true;
  protected bool mObfuscate = true;
  protected bool mPreferKeychain = true;
  protected bool mFileBackup = true;
  protected bool mUseKeychain = true;
  protected bool mUseFile = true;

  protected object mLock = new object();

  public static event Action BadHashEvent;

  public bool SaveInProgess {
    get {
      return mSaveInProgress;
    }
  }

  public MemoryStream DataStream {
    get {
      return mDataStream;
    }
  }

  public string DataAsUTF8String {
    get {
      // Taken under mLock so the read never sees a stream that Load is replacing.
      lock (mLock) {
        if (mDataStream == null) {
          return null;
        }

        return Encoding.UTF8.GetString(mDataStream.ToArray());
      }
    }
  }

  static FSaveFile() {
    PersistentDataPath = Application.persistentDataPath;
  }

  public FSaveFile(string name,
    bool compress = true,
    bool obfuscate = true,
    bool preferKeychain = true,
    bool fileBackup = true,
    string salt = null,
    string xor = null) {
    mBaseName = name;
    mCycleFilename = Path.Combine(PersistentDataPath, mBaseName + ".cyc");

    mCompress = compress;
    mObfuscate = obfuscate;
    mPreferKeychain = preferKeychain;
    mFileBackup = fileBackup;

    // The keychain is used only when it is preferred and available. Files are always used without
    // the keychain, and with it only when fileBackup is set. For example, preferKeychain true with
    // no keychain gives mUseKeychain false and mUseFile true.
    mUseKeychain = mPreferKeychain && FKeychain.Available;
    mUseFile = !mUseKeychain || mFileBackup;

    // Build salt by XOR'ing our base random string with customizations
    mSalt = (byte[])cSalt.Clone();
    // With no salt given, the base name customizes it, so save files with different names sign
    // identical data differently.
    if (salt == null) {
      salt = mBaseName;
    }
    byte[] saltNameExtra = Encoding.ASCII.GetBytes(salt);
    // Only the first saltNameExtra.Length bytes of the clone change. A salt of "abc" alters bytes
    // 0 to 2.
    for (int i = 0; i < saltNameExtra.Length; ++i) {
      mSalt[i] ^= saltNameExtra[i % saltNameExtra.Length];
    }

    mXor = (byte[])cXor.Clone();
    if (xor == null) {
      xor = mBaseName;
    }
    byte[] xorNameExtra = Encoding.ASCII.GetBytes(xor);
    for(int i = 0; i < xorNameExtra.Length; ++i) {
      mXor[i] ^= xorNameExtra[i % xorNameExtra.Length];
    }

    // The slot must be known before UpdateFilenames so that mName and the paths point at the last
    // completed save.
    DetermineCyclePosition();
    UpdateFilenames(mCyclePosition);
  }

  public bool Load() {
    lock (mLock) {
      byte[] fileBytes = null;

      // The keychain copy wins. The file is read only if the keychain returned nothing.
      if (mUseKeychain) {
        fileBytes = FKeychain.GetBytes(mName);
      }

      if (fileBytes == null && mUseFile) {
        try {
          // Compressed or XOR'd data lives in the .bin file and plain data in the file without an
          // extension, mirroring SaveWorker.
          if (mCompress || mObfuscate) {
            fileBytes = File.ReadAllBytes(mBinFileName);
          } else {
            fileBytes = File.ReadAllBytes(mFileName);
          }
        } catch(Exception) {
          return false;
        }
      }

      if (fileBytes == null) {
        return false;
      }

      // Undoes the XOR from SaveWorker, since XOR with the same key reverses itself. It runs
      // before decompression because the save applied it after compression.
      if (mObfuscate) {
        for (int i = 0; i < fileBytes.Length; ++i) {
          fileBytes[i] ^= mXor[i % mXor.Length];
        }
      }

      var decoder = new SevenZip.Compression.LZMA.Decoder();
      var fileBytesStream = new MemoryStream(fileBytes);
      if (mCompress) {
        mDataStream = new MemoryStream();
        try {
          // Reads the header SaveWorker wrote: 5 LZMA property bytes, then the 8-byte BitConverter
          // Int64 of the uncompressed length, then the compressed stream.
          byte[] properties = new byte[5];
          fileBytesStream.Read(properties, 0, 5);
          decoder.SetDecoderProperties(properties);

          byte[] decompressedSizeBytes = new byte[8];
          fileBytesStream.Read(decompressedSizeBytes, 0, 8);
          long decompressedSize = BitConverter.ToInt64(decompressedSizeBytes, 0);
          decoder.Code(fileBytesStream, mDataStream, fileBytesStream.Length, decompressedSize, null);
        } catch (Exception) {
          mDataStream = null;
          return false;
        }
      } else {
        // Without compression, the payload is the decoded file bytes as they are.
        mDataStream = fileBytesStream;
      }
      mDataStream.Position = 0;

      // The signature is SHA-1 over the decoded payload followed by this instance's salt, exactly
      // as SaveWorker computes it.
      string hashReal = FUtil.SHA1HashToString(FUtil.Concat<byte>(mDataStream.ToArray(), mSalt));
      string hashLoaded = null;

      if (mUseKeychain) {
        hashLoaded = FKeychain.GetString(mName + "_sig", false);
      }

      // Falls back to the .sig file when the keychain gave no signature.
      if (string.IsNullOrEmpty(hashLoaded) && mUseFile) {
        if (File.Exists(mSignatureFileName)) {
          StreamReader streamreader = new StreamReader(mSignatureFileName);

          hashLoaded = streamreader.ReadToEnd();
          hashLoaded = hashLoaded.Trim();
          streamreader.Close();
        }
      }

      // A mismatched or missing signature only raises BadHashEvent. Load still returns true and
      // keeps the data.
      if (hashReal != hashLoaded) {
        if (BadHashEvent != null) {
          BadHashEvent();
        }
      }

      return true;
    }
  }

  public void Save(XmlElement root) {
    lock (mLock) {
      // The flag is set before the thread starts so callers polling SaveInProgess see the save at
      // once. The worker clears it.
      mSaveInProgress = true;
      Thread newthread = new Thread(SaveWorkerXml);
      newthread.Start(root);
    }
  }

  public void Save(string str) {
    lock (mLock) {
      mSaveInProgress = true;
      Thread newthread = new Thread(SaveWorkerString);
      newthread.Start(str);
    }
  }

  public void Save(MemoryStream stream) {
    lock (mLock) {
      mSaveInProgress = true;
      Thread newthread = new Thread(SaveWorker);
      newthread.Start(stream);
    }
  }

  public void SaveWorkerXml(object rootObj) {
    // Runs on the save thread. Re-entering mLock in SaveWorkerString and SaveWorker works because
    // Monitor locks are reentrant on the same thread.
    lock (mLock) {
      XmlElement element = rootObj as XmlElement;
      if (element == null) {
        mSaveInProgress = false;
        return;
      }
      SaveWorkerString(element.ConvertDocToString());
    }
  }

  public void SaveWorkerString(object stringObj) {
    lock (mLock) {
      string str = stringObj as string;
      if (str == null) {
        mSaveInProgress = false;
        return;
      }

      MemoryStream stream = new MemoryStream();
      // StreamWriter defaults to UTF-8, which matches how DataAsUTF8String decodes.
      StreamWriter sw = new StreamWriter(stream);
      sw.Write(str);
      sw.Flush();
      stream.Position = 0;

      SaveWorker(stream);
    }
  }

  public void SaveWorker(object streamObj) {
    lock (mLock) {
      // The next slot wraps around: with CycleCount 3, position 2 saves to slot 0. Filenames
      // switch now so that every write below targets the new slot.
      byte newPosition = (byte)((mCyclePosition + 1) % CycleCount);
      UpdateFilenames(newPosition);

      MemoryStream dataStream = streamObj as MemoryStream;
      if (dataStream == null) {
        mSaveInProgress = false;
        return;
      }

      var encoder = new SevenZip.Compression.LZMA.Encoder();
      MemoryStream processedStream;
      if (mCompress) {
        processedStream = new MemoryStream();
        // Writes the header Load expects. The -1 sizes let the encoder read dataStream to its end.
        encoder.WriteCoderProperties(processedStream);
        processedStream.Write(BitConverter.GetBytes(dataStream.Length), 0, 8);
        encoder.Code(dataStream, processedStream, -1, -1, null);
      } else {
        processedStream = dataStream;
      }
      byte[] fileBytes = processedStream.ToArray();

      // Applied after compression, so Load must strip it first.
      if (mObfuscate) {
        for (int i = 0; i < fileBytes.Length; ++i) {
          fileBytes[i] ^= mXor[i % mXor.Length];
        }
      }

      if (mUseKeychain) {
        FKeychain.SetBytes(mName, fileBytes);
      }

      try {
      if (mUseFile) {
        BinaryWriter writer;
        if (mCompress || mObfuscate) {
          writer = new BinaryWriter(File.Create(mBinFileName));
        } else {
          writer = new BinaryWriter(File.Create(mFileName));
        }

        if (writer == null) {
          Debug.LogWarning("Open file for writing failed: " + mBinFileName);
          mSaveInProgress = false;
          return;
        }

        writer.Write(fileBytes);
        writer.Close();
      }

      // Hashes the uncompressed payload rather than the stored bytes, so Load can check it after
      // decoding.
      string hash = FUtil.SHA1HashToString(FUtil.Concat<byte>(dataStream.ToArray(), mSalt));

      if (mUseKeychain) {
        FKeychain.SetString(mName + "_sig", hash, false);
      }
      if (mUseFile) {
        StreamWriter streamwriter = File.CreateText(mSignatureFileName);
        streamwriter.Write(hash);
        streamwriter.Close();
      }
      } catch (Exception e) {
        // Restores the current slot's filenames and leaves the cycle position unchanged, so Load
        // keeps reading the last complete save.
        Debug.LogWarning("Writing save file failed: " + e.Message);
        UpdateFilenames(mCyclePosition);
        mSaveInProgress = false;
        return;
      }

      // Recorded last, so the new slot becomes current only once data and signature are both
      // written.
      SaveCyclePosition(newPosition);

      mSaveInProgress = false;
    }
  }

  // Delete all associated files
  public void Delete() {
    // Deletes the plain, .bin and .sig files for every slot, plus the cycle file, then resets to
    // slot 0. Each delete swallows its own exception so the rest still run.
    if (mUseKeychain) {
      throw new Exception(string.Format("FSaveFile.Delete doesn't work on the keychain (Filename: {0})", mFileName));
    }

    for (byte i = 0; i < CycleCount; ++i) {
      UpdateFilenames(i);
      try {
        if (File.Exists(mFileName)) {
          File.Delete(mFileName);
        }
      } catch (Exception) { }

      try {
        if (File.Exists(mBinFileName)) {
          File.Delete(mBinFileName);
        }
      } catch(Exception) { }

      try {
        if (File.Exists(mSignatureFileName)) {
          File.Delete(mSignatureFileName);
        }
      } catch (Exception) { }

      try {
        if (File.Exists(mSignatureFileName)) {
          File.Delete(mSignatureFileName);
        }
      } catch (Exception) { }
    }

    try {
      if (File.Exists(mCycleFilename)) {
        File.Delete(mCycleFilename);
      }
    } catch (Exception) { }

    mCyclePosition = 0;
    UpdateFilenames(mCyclePosition);
  }

  /// <summary>
  /// The keychain value wins if it is exactly one byte; otherwise the cycle file is tried. Any
  /// other result falls back to slot 0.
  /// </summary>
  protected void DetermineCyclePosition() {
    byte[] cycleBytes = null;
    if (mUseKeychain) {
      cycleBytes = FKeychain.GetBytes(mBaseName + "_cyc");
    }
    if (cycleBytes == null || cycleBytes.Length != 1) {
      if (mUseFile && File.Exists(mCycleFilename)) {
        try {
          cycleBytes = File.ReadAllBytes(mCycleFilename);
        } catch (Exception) { }
      }
    }
    if (cycleBytes != null && cycleBytes.Length == 1) {
      mCyclePosition = cycleBytes[0];
    } else {
      mCyclePosition = 0;
    }
  }

  protected bool SaveCyclePosition(byte cyclePosition) {
    byte[] cycleBytes = new byte[1] { cyclePosition };
    if (mUseKeychain) {
      FKeychain.SetBytes(mBaseName + "_cyc", cycleBytes);
    }
    if (mUseFile) {
      BinaryWriter writer = new BinaryWriter(File.Create(mCycleFilename));
      if (writer == null) {
        Debug.LogWarning("Open file for writing failed: " + mCycleFilename);
        return false;
      }

      writer.Write(cycleBytes);
      writer.Close();
    }

    mCyclePosition = cyclePosition;

    return true;
  }

  /// <summary>
  /// Slot 0 uses the base name as it is. Slot 2 with base "save" gives "save_2", "save_2.bin" and
  /// "save_2.sig" under PersistentDataPath. mName is also the keychain key.
  /// </summary>
  protected void UpdateFilenames(byte cyclePosition) {
    string ext;
    if (cyclePosition == 0) {
      ext = string.Empty;
    } else {
      ext = "_" + cyclePosition.ToString();
    }
    mName = mBaseName + ext;
    mFileName = Path.Combine(PersistentDataPath, mName);
    mBinFileName = mFileName + ".bin";
    mSignatureFileName = mFileName + ".sig";
  }
}
