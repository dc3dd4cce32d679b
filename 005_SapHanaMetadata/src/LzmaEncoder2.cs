/*
 * Finds repeated byte sequences for an LZ-style compressor and keeps the decoding-side history,
 * plus a set of wrapper components. SlidingWindow reads an input stream into a byte buffer that
 * keeps history behind a cursor and lookahead in front of it. LzmaEncoder2 hashes the bytes at the
 * cursor to find earlier positions, walks a binary tree of those positions in its son array, and
 * reports (length, distance) pairs. Callers run ConfigureProfile, then SetupBuffers, AttachInput
 * and ResetEncoder, and then FindMatches or SkipMatches once per byte. OutputWindow is a circular
 * buffer that can replay earlier output into a stream. The remaining classes forward calls to an
 * engine, turn ArchiveException into ComponentException, and pass events to an optional listener.
 */
using System;
using System.IO;

namespace SapHana.Metadata {
  /// <summary>
  /// Each position in the last cyclicSize positions owns two child links in son. Together these
  /// form a binary search tree ordered by the bytes that follow each position. hashTable maps a
  /// hash of the next bytes to the newest position with that hash, which is the tree root for that
  /// hash. Positions are stored as cursor values, and 0 means empty.
  /// </summary>
  internal sealed class LzmaEncoder2 : SlidingWindow, ILzmaMatchFinder, ILzmaInputWindow {
    /// <summary>
    /// Must run before SetupBuffers, because SetupBuffers sizes hashTable from useHashArray and
    /// fixHashSize. Profiles above 2 use the hashed mode, where a match needs at least 4 bytes of
    /// lookahead. Profiles up to 2 use a direct two-byte hash.
    /// </summary>
    public void ConfigureProfile(int profile) {
      useHashArray = profile > 2;
      if(useHashArray) {
        directBytes = 0;
        minMatchCheck = 4;
        // 65536 + 1024 = 66560 slots: slots 0..1023 hold the 2-byte hash heads and 1024..66559 the
        // 3-byte heads, so the main hash starts after both.
        fixHashSize = 0x10000U * 1 + 0x400U * 1;
        return;
      }
      // In direct mode the hash is the first two bytes themselves, so every candidate already
      // shares those 2 bytes and the tree walk starts comparing at byte 2.
      directBytes = 2;
      minMatchCheck = 3;
      fixHashSize = 0;
    }

    public void AttachInput(Stream input) {
      SetInputStream(input);
    }

    public void DetachInput() {
      ClearInput();
    }

    /// <summary>
    /// Refills the buffer from the attached stream and clears every hash head, so no position from
    /// an earlier run can become a candidate.
    /// </summary>
    public void ResetEncoder() {
      ResetCursor();
      for(uint index = 0; index < hashSizeSum; index++) {
        hashTable[index] = 0;
      }
      cyclicPos = 0;
      // ShiftBuffer(-1) wraps bufferStart to 0xFFFFFFFF and sets cursor to 1; their sum still
      // wraps to window index 0. The first real position is therefore 1, and a hash slot holding 0
      // can never pass the curMatch > matchMinPos test.
      ShiftBuffer(-1);
    }

    /// <summary>
    /// FindMatches and SkipMatches call this once per byte, so cyclicPos stays equal to the cursor
    /// modulo cyclicSize. That value is the son slot reused for the current position.
    /// </summary>
    public void AdvanceWindow() {
      if(++cyclicPos >= cyclicSize) {
        cyclicPos = 0;
      }

      MoveCursor();

      // Rebases all stored positions before the cursor can leave the positive int range used for
      // indexing.
      if(cursor == int.MaxValue) {
        Normalize();
      }
    }

    /// <summary>
    /// offset is relative to the cursor and may be negative to read history, as far back as the
    /// window keeps it.
    /// </summary>
    public byte PeekByte(int offset) {
      return GetByte(offset);
    }

    /// <summary>
    /// distance uses the same minus-one form that FindMatches reports; see CountCommonBytes.
    /// </summary>
    public uint MatchLength(int offset, uint distance, uint limit) {
      return CountCommonBytes(offset, distance, limit);
    }

    public uint AvailableBytes() {
      return RemainingBytes();
    }

    /// <summary>
    /// The largest accepted history is 0x80000000 - 0x101 bytes; anything larger throws before any
    /// buffer is touched.
    /// </summary>
    public void SetupBuffers(uint historySize, uint keepBefore, uint matchMax, uint keepAfter) {
      if(historySize > 0x80000000U - 0x101) throw new Exception();

      // Limits the tree steps per position. For example, matchMax 273 gives 16 + 136 = 152 steps.
      cutValue = 16 + (matchMax >> 1);

      // The buffer keeps historySize + keepBefore bytes behind the cursor and matchMax + keepAfter
      // ahead of it. Half of their sum plus 256 is extra room, so a slide is not needed after
      // every byte.
      uint reserve = (historySize + keepBefore + matchMax + keepAfter) / 2 + 256;

      InitializeBuffers(historySize + keepBefore, matchMax + keepAfter, reserve);

      matchMaxLen = matchMax;

      // One slot per history position plus one for the current position, with two links each. The
      // array is reallocated only when the size changes; ResetEncoder does not clear it.
      uint newCyclicSize = historySize + 1;
      if(cyclicSize != newCyclicSize) {
        son = new uint[(cyclicSize = newCyclicSize) * 2];
      }

      // Direct mode uses 65536 heads. Hashed mode spreads the top bit of historySize - 1 downward,
      // halves the result and keeps at least 0xFFFF. For example, 4 MiB gives 0x3FFFFF, then
      // 0x1FFFFF, so hashMask is 0x1FFFFF and the table has 0x200000 + 66560 slots.
      uint hashSize = 1 * 0x10000U;
      if(useHashArray) {
        hashSize = historySize - 1;
        hashSize |= hashSize >> 1;
        hashSize |= hashSize >> 2;
        hashSize |= hashSize >> 4;
        hashSize |= hashSize >> 8;
        hashSize >>= 1;
        hashSize |= 0xFFFF;

        // Caps the main hash mask near 16M entries by halving anything larger.
        if(hashSize > 0x1000000) {
          hashSize >>= 1;
        }

        hashMask = hashSize;
        hashSize++;
        hashSize += fixHashSize;
      }
      // Reallocated only when the total changes. ResetEncoder clears the table either way, so
      // contents from before a reset are never read.
      if(hashSize != hashSizeSum) {
        hashTable = new uint[hashSizeSum = hashSize];
      }
    }

    /// <summary>
    /// Fills distances with (length, distance - 1) pairs whose lengths strictly increase, and
    /// returns the number of uints written, which is twice the pair count. The current position is
    /// inserted into the tree, and the window always moves one byte.
    /// </summary>
    public uint FindMatches(uint[] distances) {
      uint lenLimit;

      // Near the end of input, lenLimit is clipped to the bytes left. When fewer than
      // minMatchCheck remain, the hash would read past valid data, so the position is skipped
      // without being inserted.
      if(cursor + matchMaxLen <= validBytes) {
        lenLimit = matchMaxLen;
      } else {
        lenLimit = validBytes - cursor;

        if(lenLimit < minMatchCheck) {
          AdvanceWindow();
          return 0;
        }
      }

      uint offset = 0;
      // Candidates at or below matchMinPos have left the cyclic history. Because an empty slot
      // holds 0, which is never above matchMinPos, empty slots also stop the search.
      uint matchMinPos = cursor > cyclicSize ? cursor - cyclicSize : 0;
      uint current = bufferStart + cursor;
      // Starting at 1 means only matches of 2 or more bytes can be recorded.
      uint maxLen = 1;
      uint hashValue;
      uint hash2 = 0;
      uint hash3 = 0;

      if(useHashArray) {
        // hash2 keeps 10 bits from two bytes, hash3 16 bits from three bytes, and hashValue mixes
        // in a fourth byte under hashMask.
        uint temp = Crc32.hra[window[current]] ^ window[current + 1];
        hash2 = temp & (1024 - 1);
        int mixed = (int)(temp ^ (((uint)window[current + 2] << 8)));
        hash3 = (uint)(mixed & 0xFFFF);
        hashValue = (((uint)mixed) ^ (Crc32.hra[window[current + 3]] << 5)) & hashMask;

      } else {
        hashValue = (uint)(window[(int)(current)] ^ (window[(int)(current + 1)] << 8));
      }

      uint curMatch = hashTable[(int)(fixHashSize + hashValue)];

      if(useHashArray) {
        // The previous heads are read as candidates before the current position replaces them.
        uint match2 = hashTable[hash2];
        uint match3 = hashTable[(int)(1024 + hash3)];
        hashTable[hash2] = cursor;
        hashTable[(int)(1024 + hash3)] = cursor;

        // Only the first byte of the 2-byte candidate is compared here before it is reported as
        // length 2.
        if(match2 > matchMinPos && window[bufferStart + match2] == window[current]) {
          distances[offset++] = maxLen = 2;
          distances[offset++] = cursor - match2 - 1;
        }
        if(match3 > matchMinPos && window[bufferStart + match3] == window[current]) {
          // When the 3-byte candidate is the same position, the length-2 pair is dropped, so that
          // distance appears once with its longer length.
          if(match3 == match2) {
            offset -= 2;
          }
          distances[offset++] = maxLen = 3;
          distances[offset++] = cursor - match3 - 1;
          match2 = match3;
        }
        // If the last short candidate is also the tree root, the tree walk will report it with its
        // full length, so the last pair is withdrawn and maxLen goes back to 1.
        if(offset != 0 && match2 == curMatch) {
          offset -= 2;
          maxLen = 1;
        }
      }

      // The current position becomes the new root. The walk below splits the old tree into a
      // smaller-than-current part hung from ptr0 and a greater part hung from ptr1.
      hashTable[(int)(fixHashSize + hashValue)] = cursor;
      // ptr0 and ptr1 start at the current slot's two open child links. Each is moved down to the
      // link that the next candidate on its side will fill.
      uint ptr1 = (cyclicPos << 1) + 1;
      uint ptr0 = cyclicPos << 1;
      uint len0;
      uint len1;
      // len1 and len0 are the common-prefix lengths already proven on the smaller and greater
      // sides. Any node between them shares at least the minimum of the two, so comparing can
      // start there.
      len0 = len1 = directBytes;

      // In direct mode the root shares the first two bytes. If byte 2 differs, the match is
      // exactly 2 long, and the tree walk, which starts comparing at byte 2, would not report it.
      if(directBytes != 0 && curMatch > matchMinPos && window[bufferStart + curMatch + directBytes] != window[current + directBytes]) {
        distances[offset++] = maxLen = directBytes;
        distances[offset++] = cursor - curMatch - 1;
      }

      uint count = cutValue;

      for(; ; ) {
        // The walk stops when there are no more in-range candidates or the step budget is spent.
        // Both open links are closed with 0, meaning empty.
        if(curMatch <= matchMinPos || count-- == 0) {
          son[ptr1] = son[ptr0] = 0;
          break;
        }

        uint delta = cursor - curMatch;
        // Finds the candidate's son slot, wrapping backwards. For example, cyclicSize 8, cyclicPos
        // 2 and delta 5 give slot 2 - 5 + 8 = 5, which is index 10.
        uint cyclicIndex = (delta <= cyclicPos ? cyclicPos - delta : cyclicPos - delta + cyclicSize) << 1;
        uint candidate = bufferStart + curMatch;
        uint len = Math.Min(len0, len1);

        if(window[(int)(candidate + len)] == window[current + len]) {
          while((++len) != lenLimit) {
            if(window[candidate + len] != window[current + len]) {
              break;
            }
          }
          // Only a longer match adds a pair, which keeps the lengths increasing. The stored
          // distance is delta - 1.
          if(maxLen < len) {
            distances[offset++] = maxLen = len;
            distances[offset++] = delta - 1;
            // A candidate equal to the current bytes for the whole limit is replaced: the current
            // position takes its children, and the candidate leaves the tree.
            if(len == lenLimit) {
              son[ptr0] = son[cyclicIndex];
              son[ptr1] = son[(int)(cyclicIndex + 1)];
              break;
            }
          }
        }
        // The first differing byte decides the side. A smaller candidate goes under ptr0 and the
        // walk follows its greater child; a greater one goes under ptr1 and the walk follows its
        // smaller child.
        if(window[(int)(candidate + len)] < window[(int)(current + len)]) {
          son[ptr0] = curMatch;
          ptr0 = cyclicIndex + 1;
          curMatch = son[ptr0];
          len1 = len;
        } else {
          son[ptr1] = curMatch;
          ptr1 = cyclicIndex;
          curMatch = son[ptr1];
          len0 = len;
        }
      }
      AdvanceWindow();

      return offset;
    }

    /// <summary>
    /// Inserts count positions into the tree exactly as FindMatches does, but records nothing.
    /// count must be at least 1: with 0, the decrement wraps and the loop would run 2^32 times.
    /// </summary>
    public void SkipMatches(uint count) {
      do {
        uint lenLimit;

        if(cursor + matchMaxLen <= validBytes) {
          lenLimit = matchMaxLen;
        } else {
          lenLimit = validBytes - cursor;

          // continue in a do-while jumps to the condition, so a skipped tail position still counts
          // against count.
          if(lenLimit < minMatchCheck) {
            AdvanceWindow();
            continue;
          }
        }

        uint matchMinPos = cursor > cyclicSize ? cursor - cyclicSize : 0;
        uint current = bufferStart + cursor;
        uint hashValue;

        // No short pairs are reported here, so the 2- and 3-byte heads are overwritten at once
        // without being read.
        if(useHashArray) {
          uint temp = Crc32.hra[window[current]] ^ window[current + 1];
          uint hash2 = temp & (1024 - 1);
          hashTable[hash2] = cursor;
          int mixed = (int)(temp ^ (((uint)window[current + 2]) << 8));
          uint hash3 = (uint)(mixed & 0xFFFF);
          hashTable[(int)(1024 + hash3)] = cursor;
          hashValue = (((uint)mixed) ^ (Crc32.hra[window[current + 3]] << 5)) & hashMask;

        } else {
          hashValue = (uint)(window[(int)(current)] ^ (window[(int)(current + 1)] << 8));
        }

        uint curMatch = hashTable[(int)(fixHashSize + hashValue)];
        hashTable[(int)(fixHashSize + hashValue)] = cursor;
        uint ptr1 = (cyclicPos << 1) + 1;
        uint ptr0 = cyclicPos << 1;
        uint len0 = directBytes;
        uint len1 = directBytes;
        uint remaining = cutValue;

        for(; ; ) {
          if(curMatch <= matchMinPos || remaining-- == 0) {
            son[ptr1] = son[ptr0] = 0;
            break;
          }
          uint delta = cursor - curMatch;
          uint cyclicIndex = (delta <= cyclicPos ? cyclicPos - delta : cyclicPos - delta + cyclicSize) << 1;
          uint candidate = bufferStart + curMatch;
          uint len = Math.Min(len0, len1);

          if(window[(int)(candidate + len)] == window[(int)(current + len)]) {
            while((++len) != lenLimit) {
              if(window[candidate + len] != window[current + len]) {
                break;
              }
            }
            // The same full-length replacement as in FindMatches keeps the two trees identical in
            // shape.
            if(len == lenLimit) {
              son[ptr0] = son[cyclicIndex];
              son[ptr1] = son[cyclicIndex + 1];
              break;
            }
          }

          if(window[(int)(candidate + len)] < window[(int)(current + len)]) {
            son[ptr0] = curMatch;
            ptr0 = cyclicIndex + 1;
            curMatch = son[ptr0];
            len1 = len;
          } else {
            son[ptr1] = curMatch;
            ptr1 = cyclicIndex;
            curMatch = son[ptr1];
            len0 = len;
          }
        }
        AdvanceWindow();
      } while(--count != 0);
    }

    /// <summary>
    /// Entries at or below subValue fall outside the history and become 0 (empty); every other
    /// entry shifts down by subValue.
    /// </summary>
    private void SubtractOffset(uint[] items, uint count, uint subValue) {
      for(uint index = 0; index < count; index++) {
        uint value = items[index];
        items[index] = (value > subValue) ? (value - subValue) : 0;
      }
    }

    /// <summary>
    /// subValue = cursor - cyclicSize. For example, cursor 0x7FFFFFFF with cyclicSize 0x400001
    /// leaves the cursor at 0x400001. ShiftBuffer adds subValue to bufferStart, so every byte keeps
    /// its window index.
    /// </summary>
    private void Normalize() {
      uint subValue = cursor - cyclicSize;
      SubtractOffset(son, cyclicSize * 2, subValue);
      SubtractOffset(hashTable, hashSizeSum, subValue);
      ShiftBuffer((int)(subValue));
    }

    /// <summary>
    /// Tree steps allowed per position; SetupBuffers overwrites this default.
    /// </summary>
    private uint cutValue = 0U * 0x10000 + 0U * 0x100 + 0xFF;
    /// <summary>
    /// Number of son slots, which is historySize + 1.
    /// </summary>
    private uint cyclicSize = 0U * 0x10000 + 0U * 0x100 + 0;
    private uint matchMaxLen = 0U * 0x10000 + 0U * 0x100 + 0;
    /// <summary>
    /// The son slot of the current position, advanced together with the cursor.
    /// </summary>
    private uint cyclicPos = 0U * 0x10000 + 0U * 0x100 + 0;
    /// <summary>
    /// Two links per slot, at 2 * slot (smaller side) and 2 * slot + 1 (greater side).
    /// </summary>
    private uint[] son = null;
    private bool useHashArray = true;
    /// <summary>
    /// The layout depends on the mode: side heads first, then the main heads starting at
    /// fixHashSize.
    /// </summary>
    private uint[] hashTable = null;
    private uint hashMask = 0U * 0x10000 + 0U * 0x100 + 0;
    /// <summary>
    /// The fewest lookahead bytes needed to hash a position.
    /// </summary>
    private uint minMatchCheck = 0U * 0x10000 + 0U * 0x100 + 4;
    private uint hashSizeSum = 0U * 0x10000 + 0U * 0x100 + 0;
    /// <summary>
    /// Bytes a direct-mode candidate is known to share with the current position, or 0 in hashed
    /// mode.
    /// </summary>
    private uint directBytes = 0U * 0x10000 + 0U * 0x100 + 0;
    private uint fixHashSize = 0x10000U * 1 + 0x400U * 1;
  }

  /// <summary>
  /// Byte buffer over an input stream. The byte at position p is window[bufferStart + p].
  /// bufferStart may wrap below zero as a uint; sums still land on the right index because uint
  /// arithmetic wraps modulo 2^32.
  /// </summary>
  internal class SlidingWindow {
    public byte[] window = null;
    private Stream stream = null;
    /// <summary>
    /// When the cursor passes posLimit, MoveCursor refills the buffer. While the stream lasts,
    /// posLimit stays keepSizeAfter bytes short of validBytes.
    /// </summary>
    private uint posLimit = 0U * 0x10000 + 0U * 0x100 + 0;
    private bool streamEnded = false;
    /// <summary>
    /// The window index beyond which the buffer must slide so that keepSizeAfter bytes of lookahead
    /// still fit.
    /// </summary>
    private uint lastSafePosition = 0U * 0x10000 + 0U * 0x100 + 0;
    public uint bufferStart = 0U * 0x10000 + 0U * 0x100 + 0;
    public uint bufferSize = 0U * 0x10000 + 0U * 0x100 + 0;
    public uint cursor = 0;
    private uint keepSizeBefore = 0U * 0x10000 + 0U * 0x100 + 0;
    private uint keepSizeAfter = 0U * 0x10000 + 0U * 0x100 + 0;
    public uint validBytes = 0U * 0x10000 + 0U * 0x100 + 0;

    /// <summary>
    /// Moves everything from keepSizeBefore + 1 bytes before the cursor to the front of the buffer.
    /// For example, bufferStart 0, cursor 1000 and keepBefore 600 give offset 399. Bytes 399 onward
    /// move to index 0, and the cursor's index becomes 601.
    /// </summary>
    public void SlideWindow() {
      uint offset = bufferStart + cursor - keepSizeBefore;
      if(offset > 0) {
        offset--;
      }
      uint count = bufferStart + validBytes - offset;
      for(uint index = 0; index < count; index++) {
        window[index] = window[offset + index];
      }
      bufferStart -= offset;
    }

    /// <summary>
    /// Reads until the buffer is full or the stream returns 0. After end of stream, it returns at
    /// once on later calls.
    /// </summary>
    public virtual void FillBuffer() {
      if(streamEnded) {
        return;
      }

      for(; ; ) {
        // Free space after the last valid byte.
        int size = (int)(bufferSize - (bufferStart + validBytes));
        if(size == 0) {
          return;
        }

        int read = stream.Read(window, (int)(bufferStart + validBytes), size);
        if(read == 0) {
          // At end of stream the cursor may run up to validBytes, but no further than
          // lastSafePosition allows.
          posLimit = validBytes;
          if(bufferStart + posLimit > lastSafePosition) posLimit = lastSafePosition - bufferStart;
          streamEnded = true;
          return;
        }
        validBytes += (uint)(read);
        if(validBytes >= cursor + keepSizeAfter) posLimit = validBytes - keepSizeAfter;
      }
    }

    private void FreeBuffer() {
      window = null;
    }

    /// <summary>
    /// The buffer is reallocated only when its size changes, so a same-size setup keeps the array.
    /// </summary>
    public void InitializeBuffers(uint keepBefore, uint keepAfter, uint reserve) {
      keepSizeBefore = keepBefore;
      keepSizeAfter = keepAfter;

      uint size = keepBefore + keepAfter + reserve;
      if(window == null || bufferSize != size) {
        FreeBuffer();
        bufferSize = size;
        window = new byte[bufferSize];
      }

      lastSafePosition = bufferSize - keepAfter;
    }

    public void SetInputStream(Stream input) {
      stream = input;
    }

    public void ClearInput() {
      stream = null;
    }

    /// <summary>
    /// Must run after SetInputStream, because FillBuffer reads from that stream straight away.
    /// </summary>
    public void ResetCursor() {
      bufferStart = cursor = validBytes = 0;
      streamEnded = false;
      FillBuffer();
    }

    /// <summary>
    /// Only when the cursor passes posLimit does it slide, if needed, and then refill. The slide
    /// comes first, so the read has room behind the valid data.
    /// </summary>
    public void MoveCursor() {
      if(++cursor > posLimit) {
        if(bufferStart + cursor > lastSafePosition) SlideWindow();
        FillBuffer();
      }
    }

    public byte GetByte(int offset) {
      return window[bufferStart + cursor + offset];
    }

    /// <summary>
    /// Compares bytes at cursor + offset with the bytes distance + 1 back. For example, offset 0
    /// and distance 3 compare each byte with the one 4 positions earlier. After end of stream,
    /// limit is clipped to the valid bytes.
    /// </summary>
    public uint CountCommonBytes(int offset, uint distance, uint limit) {
      if(streamEnded) {
        if(cursor + offset + limit > validBytes) {
          limit = (uint)(validBytes - (cursor + offset));
        }
      }
      distance++;
      uint start = bufferStart + cursor + (uint)(offset);
      uint length = 0;
      for(; length < limit && window[start + length] == window[start + length - distance]; length++) ;

      return length;
    }

    public uint RemainingBytes() {
      return validBytes - cursor;
    }

    /// <summary>
    /// Adds delta to bufferStart and subtracts it from every position, so window indexes stay the
    /// same while position numbers change.
    /// </summary>
    public void ShiftBuffer(int delta) {
      bufferStart += (uint)(delta);
      posLimit -= (uint)(delta);
      cursor -= (uint)(delta);
      validBytes -= (uint)(delta);
    }
  }

  /// <summary>
  /// Circular history of windowSize bytes. Bytes between streamPos and pos have not been written
  /// yet. When pos reaches the end, the pending bytes are flushed and pos wraps to 0.
  /// </summary>
  internal sealed class OutputWindow {
    private byte[] buffer = null;
    private uint pos = 0U * 0x10000 + 0U * 0x100 + 0;
    private uint windowSize = 0U * 0x10000 + 0U * 0x100 + 0;
    private uint streamPos = 0U * 0x10000 + 0U * 0x100 + 0;
    private Stream stream = null;
    public uint totalBytes = 0U * 0x10000 + 0U * 0x100 + 0;

    /// <summary>
    /// Resets both positions but not totalBytes. The array is replaced only when the size changes.
    /// </summary>
    public void SetCapacity(uint size) {
      if(windowSize != size) {
        buffer = new byte[size];
      }
      windowSize = size;
      pos = 0;
      streamPos = 0;
    }

    /// <summary>
    /// Flushes pending bytes to the previous stream first. With solid set, the positions and
    /// history are kept, so later matches can reach back into earlier output.
    /// </summary>
    public void Attach(Stream output, bool solid) {
      Detach();
      stream = output;
      if(!solid) {
        streamPos = pos = totalBytes = 0;
      }
    }

    public void Detach() {
      FlushToStream();
      stream = null;
    }

    /// <summary>
    /// Writes the pending span in one call and wraps pos to 0 once the buffer is full.
    /// </summary>
    public void FlushToStream() {
      uint size = pos - streamPos;
      if(size == 0) return;
      stream.Write(buffer, (int)(streamPos), (int)(size));
      if(pos >= windowSize) pos = 0;
      streamPos = pos;
    }

    /// <summary>
    /// distance is one less than the real back distance. An underflowed source wraps. For example,
    /// windowSize 16, pos 2 and distance 4 give source 13. The copy goes byte by byte so overlaps
    /// repeat a pattern: distance 0 with length 3 writes the last byte three times.
    /// </summary>
    public void CopyMatch(uint distance, uint length) {
      uint source = pos - distance - 1;
      if(source >= windowSize) {
        source += windowSize;
      }
      while(length > 0) {
        if(source >= windowSize) source = 0;
        buffer[pos++] = buffer[source++];
        if(pos >= windowSize) FlushToStream();
        length--;
      }
    }

    public void PutByte(byte value) {
      buffer[pos++] = value;
      if(pos >= windowSize) FlushToStream();
    }

    /// <summary>
    /// Reads the byte distance + 1 back, wrapping in the same way as CopyMatch.
    /// </summary>
    public byte GetByteAt(uint distance) {
      uint index = pos - distance - 1;
      if(index >= windowSize) {
        index += windowSize;
      }
      return buffer[index];
    }
  }

  /// <summary>
  /// Exception carrying an integer code. The code stays -1 unless the inner exception is an
  /// ArchiveException, in which case it comes from that exception's H().
  /// </summary>
  internal class ComponentException : System.Exception {
    private System.Int32 errorCode = -1;

    public ComponentException() : base() {
    }

    /// <summary>
    /// The message is taken from the inner exception's L().
    /// </summary>
    internal ComponentException(ArchiveException inner) : this(inner.L(), inner) {
    }

    public ComponentException(System.String message, System.Exception inner) : base(message, inner) {
      if(inner != null && inner is ArchiveException) {
        errorCode = ((ArchiveException)inner).H();
      }
    }

    public System.Int32 GetErrorCode() {
      return errorCode;
    }
  }


  /// <summary>
  /// Forwards each call to its engine and rethrows any ArchiveException from the engine as a
  /// ComponentException. Events go to the listener only when one was given.
  /// </summary>
  internal class CipherWrapper : CipherWrapperBase, ICipherComponent, System.IDisposable {
    private AesCipherEngine engine;
    private ICipherWrapperEvents listener;

    public CipherWrapper() : this(null) {
    }

    public CipherWrapper(ICipherWrapperEvents handler) : this(handler, null) {
    }

    /// <summary>
    /// When no owner is passed, the wrapper passes itself as the engine's owner. The engine then
    /// gets zero, empty-string, empty-array and false values through its setters.
    /// </summary>
    public CipherWrapper(ICipherWrapperEvents handler, object owner) : base() {
      listener = handler;
      try {
        engine = new AesCipherEngine(this, (owner == null ? this : owner));
        engine.W(0);
        engine.J("");
        engine.O(new System.Byte[0]);
        engine.K(new System.Byte[0]);
        engine.P(new System.Byte[0]);
        engine.KP("");
        engine.B("");
        engine.z(false);
        engine.G(0);
        engine.v(false);
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    public void SetModeIndex(System.Int32 mode) {
      try {
        engine.W(mode);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// Case-insensitive through ToUpper. Ten names map to indexes 0 to 9. Null or an unknown name
    /// throws ArchiveException, which the catch turns into a ComponentException.
    /// </summary>
    public void SetCipherMode(System.String mode) {
      try {
        if(mode == null) {
          throw new ArchiveException("The Enum string value can't be null.");
        }

        switch(mode.ToUpper()) {
          case "CBC": {
              SetModeIndex(0);
              break;
            }


          case "ECB": {
              SetModeIndex(1);
              break;
            }


          case "OFB": {
              SetModeIndex(2);
              break;
            }


          case "CFB": {
              SetModeIndex(3);
              break;
            }


          case "CTS": {
              SetModeIndex(4);
              break;
            }


          case "8OFB": {
              SetModeIndex(5);
              break;
            }


          case "GCM": {
              SetModeIndex(6);
              break;
            }


          case "8CFB": {
              SetModeIndex(7);
              break;
            }


          case "CTR": {
              SetModeIndex(8);
              break;
            }


          case "XTS": {
              SetModeIndex(9);
              break;
            }


          default:throw new ArchiveException("The Enum string value '" + mode + "' is invalid.");
        }
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void SetKey(byte[] key) {
      try {
        engine.O(key);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void SetIv(byte[] iv) {
      try {
        engine.K(iv);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AppendData(byte[] data) {
      try {
        engine.P(data);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// Passes only count bytes starting at offset, extracted with StringUtil2.q.
    /// </summary>
    public void AppendSegment(byte[] data, System.Int32 offset, System.Int32 count) {
      try {
        engine.P(StringUtil2.q(data, offset, count));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// The text is turned into bytes by StringUtil2.GetBytes, using the value of engine.kU().
    /// </summary>
    public void AppendText(System.String text) {
      try {
        engine.P(StringUtil2.GetBytes(text, engine.kU()));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public byte[] GetOutput() {
      return engine.O();
    }

    public void SetPaddingIndex(System.Int32 padding) {
      try {
        engine.G(padding);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// Five names map to padding indexes 0 to 4. Null and unknown names fail in the same way as in
    /// SetCipherMode.
    /// </summary>
    public void SetPaddingMode(System.String padding) {
      try {
        if(padding == null) {
          throw new ArchiveException("The Enum string value can't be null.");
        }

        switch(padding.ToUpper()) {
          case "PKCS7": {
              SetPaddingIndex(0);
              break;
            }


          case "ZEROS": {
              SetPaddingIndex(1);
              break;
            }


          case "NONE": {
              SetPaddingIndex(2);
              break;
            }


          case "ANSIX923": {
              SetPaddingIndex(3);
              break;
            }


          case "ISO10126": {
              SetPaddingIndex(4);
              break;
            }


          default:throw new ArchiveException("The Enum string value '" + padding + "' is invalid.");
        }
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String ProcessString(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void FinishBlock() {
      try {
        engine.SC();
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// final is passed to the engine unchanged; the returned bytes come straight from engine.t.
    /// </summary>
    public byte[] Encrypt(byte[] data, bool final) {
      try {
        return engine.t(data, final);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void ResetEngine() {
      try {
        engine.SL();
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// The counterpart of Encrypt, passing through engine.m.
    /// </summary>
    public byte[] Decrypt(byte[] data, bool final) {
      try {
        return engine.m(data, final);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    /// <summary>
    /// Without a listener the event is dropped with no error.
    /// </summary>
    public virtual void FireError(System.Int32 code, System.String description) {
      if(listener != null) {
        listener.H(code, description);
      }
    }

    public virtual void FireProgress(System.Int64 bytesProcessed, System.Int32 percent) {
      if(listener != null) {
        listener.r(bytesProcessed, percent);
      }
    }
  }


  /// <summary>
  /// Constructors only; the parameterless one passes a null handler to the base.
  /// </summary>
  internal class EncoderBase : ConnectionHandle2 {
    public EncoderBase() : this(null) {
    }

    public EncoderBase(IEncoderBaseEvents handler) : base(handler) {
    }
  }


  internal class TextSink : JsonParser {
    public TextSink() : this(null) {
    }

    public TextSink(SessionHost host) : base(host) {
    }

    /// <summary>
    /// Passes the text to L and then calls t, in that order.
    /// </summary>
    public void AppendString(System.String text) {
      L(text);
      t();
    }
  }


  /// <summary>
  /// Marked Obsolete on the class and on both constructors.
  /// </summary>
  [Obsolete("NOTE: This component is deprecated and may be removed without notice.")]
  internal class LegacyEncoder : xgF {
    [Obsolete("NOTE: This component is deprecated and may be removed without notice.")]
    public LegacyEncoder() {
    }

    [Obsolete("NOTE: This component is deprecated and may be removed without notice.")]
    public LegacyEncoder(ILegacyEncoderEvents handler) : base(handler) {
    }
  }


  /// <summary>
  /// Constructors only; the parameterless one passes a null handler to the base.
  /// </summary>
  internal class DecoderBase : xEj {
    public DecoderBase() : this(null) {
    }

    public DecoderBase(IDecoderBaseEvents handler) : base(handler) {
    }
  }


  /// <summary>
  /// Engine-backed component. The constructor feeds defaults to the engine, and items are wrapped
  /// in Certificate before being added. Every On method forwards to the listener only when one
  /// exists.
  /// </summary>
  internal class MessageSender2 : MessageSender2Base, IMetadataSink, System.IDisposable {
    private MessageSender2Engine engine;
    private IMessageSender2Events listener;

    public MessageSender2() : this(null) {
    }

    public MessageSender2(IMessageSender2Events handler) : this(handler, null) {
    }

    public MessageSender2(IMessageSender2Events handler, object owner) : base() {
      listener = handler;
      try {
        engine = new MessageSender2Engine(this, (owner == null ? this : owner));
        engine.fE(0);
        engine.wj("");
        engine.pX(0);
        engine.po(60);
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    /// <summary>
    /// encoded is wrapped in a Certificate, so any ArchiveException raised while building it is
    /// also converted.
    /// </summary>
    public void AddItem(System.String encoded) {
      try {
        engine.fU(new Certificate(encoded));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AddItemDetails(System.Int32 storeType, System.String store, System.String password, System.String subject) {
      try {
        engine.fU(new Certificate(storeType, store, password, subject));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String GetSetting(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public virtual void OnStatusCode(System.Int32 code, System.String text) {
      if(listener != null) {
        listener.F(code, text);
      }
    }

    public virtual void OnHeaderLine(System.String name, System.Int32 index, System.String value) {
      if(listener != null) {
        listener.v(name, index, value);
      }
    }

    public virtual void OnDataLine(System.Int32 index, System.String line) {
      if(listener != null) {
        listener.H(index, line);
      }
    }

    public virtual void OnTransferState(System.Int32 state, System.String description) {
      if(listener != null) {
        listener.p(state, description);
      }
    }

    public virtual void OnPartnerName(System.String name, System.Int32 index) {
      if(listener != null) {
        listener.Y(name, index);
      }
    }

    public virtual void OnTrailer(System.Int32 index, System.String name, System.String value) {
      if(listener != null) {
        listener.f(index, name, value);
      }
    }

    public virtual void OnSignatureInfo(System.String name, System.Int32 index, System.String algorithm, System.Int32 status, System.String detail, System.Int32[] codes) {
      if(listener != null) {
        listener.C(name, index, algorithm, status, detail, codes);
      }
    }

    public virtual void OnEncryptionInfo(System.String name, System.Int32 index, System.String algorithm, System.Int32 status, System.String detail) {
      if(listener != null) {
        listener.p(name, index, algorithm, status, detail);
      }
    }

    public virtual void OnMessageInfo(System.String name, System.Int32 index, System.String type, System.Int32 status, System.String detail, System.Int32 first, System.Int32 second) {
      if(listener != null) {
        listener.E(name, index, type, status, detail, first, second);
      }
    }

    public virtual void OnPayloadChunk(byte[] data, System.String subject, System.String issuer, System.String status, bool[] accept) {
      if(listener != null) {
        listener.H(data, subject, issuer, status, accept);
      }
    }

    public virtual void OnMessageText(System.String text) {
      if(listener != null) {
        listener.j(text);
      }
    }
  }


  /// <summary>
  /// Same pattern as MessageSender2: defaults through setters, items wrapped in Certificate, and
  /// events forwarded only to a present listener.
  /// </summary>
  internal class MessageReceiver : MessageReceiverBase, IMetadataSink, System.IDisposable {
    private MessageReceiverEngine engine;
    private IMessageReceiverEvents listener;

    public MessageReceiver() : this(null) {
    }

    public MessageReceiver(IMessageReceiverEvents handler) : this(handler, null) {
    }

    public MessageReceiver(IMessageReceiverEvents handler, object owner) : base() {
      listener = handler;
      try {
        engine = new MessageReceiverEngine(this, (owner == null ? this : owner));
        engine.Uf("");
        engine.UT("");
        engine.UE("");
        engine.rM("");
        engine.UZ(false);
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    public void AddItem(System.String encoded) {
      try {
        engine.rj(new Certificate(encoded));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AddItemDetails(System.Int32 storeType, System.String store, System.String password, System.String subject) {
      try {
        engine.rj(new Certificate(storeType, store, password, subject));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String GetSetting(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public virtual void OnTrace(System.String direction, System.String message) {
      if(listener != null) {
        listener.e(direction, message);
      }
    }

    public virtual void OnLogLine(System.String type, System.String message) {
      if(listener != null) {
        listener.Y(type, message);
      }
    }

    public virtual void OnFlags(System.String name, System.String value, bool[] flags) {
      if(listener != null) {
        listener.P(name, value, flags);
      }
    }

    public virtual void OnCode(System.Int32 code, System.String description) {
      if(listener != null) {
        listener.F(code, description);
      }
    }

    public virtual void OnBinary(System.String name, byte[] data) {
      if(listener != null) {
        listener.m(name, data);
      }
    }

    public virtual void OnFields(System.String first, System.String second, System.String third, System.String fourth) {
      if(listener != null) {
        listener.G(first, second, third, fourth);
      }
    }

    public virtual void OnBlob(System.String first, System.String second, System.String third, byte[] data) {
      if(listener != null) {
        listener.D(first, second, third, data);
      }
    }

    public virtual void OnPayloadChunk(byte[] data, System.String subject, System.String issuer, System.String status, bool[] accept) {
      if(listener != null) {
        listener.o(data, subject, issuer, status, accept);
      }
    }

    public virtual void OnMessageText(System.String text) {
      if(listener != null) {
        listener.n(text);
      }
    }
  }


  /// <summary>
  /// Same wrapper pattern. The constructor passes a longer list of fixed strings and numbers to the
  /// engine before any caller setting.
  /// </summary>
  internal class SenderSession : SenderSessionBase, IMetadataSink, System.IDisposable {
    private SenderSessionEngine engine;
    private ISenderSessionEvents listener;

    public SenderSession() : this(null) {
    }

    public SenderSession(ISenderSessionEvents handler) : this(handler, null) {
    }

    public SenderSession(ISenderSessionEvents handler, object owner) : base() {
      listener = handler;
      try {
        engine = new SenderSessionEngine(this, (owner == null ? this : owner));
        engine.O("");
        engine.u("");
        engine.uu("");
        engine.H(0);
        engine.i("3DES");
        engine.uw("");
        engine.J("");
        engine.uf("");
        engine.uT("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
        engine.uM("");
        engine.uS("");
        engine.uE("");
        engine.ub("sha-256");
        engine.pX(0);
        engine.uJ("");
        engine.po(60);
        engine.vA("");
        engine.ui(false);
        engine.uc(false);
        engine.Jt("IPWorks EDI AS2Sender Component - www.nsoftware.com");
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    /// <summary>
    /// Items go to engine.fU, the same entry point MessageSender2 uses.
    /// </summary>
    public void AddItem(System.String encoded) {
      try {
        engine.fU(new Certificate(encoded));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AddItemDetails(System.Int32 storeType, System.String store, System.String password, System.String subject) {
      try {
        engine.fU(new Certificate(storeType, store, password, subject));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String GetSetting(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public virtual void OnLabel(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.m(index, text);
      }
    }

    public virtual void OnDetail(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.A(index, text);
      }
    }

    public virtual void OnCountChange(System.Int32 count) {
      if(listener != null) {
        listener.m(count);
      }
    }

    public virtual void OnValue(System.Int32 index, System.String value) {
      if(listener != null) {
        listener.W(index, value);
      }
    }

    public virtual void OnName(System.String name, System.String value) {
      if(listener != null) {
        listener.q(name, value);
      }
    }

    public virtual void OnBytes(System.String name, byte[] data) {
      if(listener != null) {
        listener.g(name, data);
      }
    }

    public virtual void OnRecord(System.String first, System.String second, System.String third, System.String fourth, System.String fifth, bool flag) {
      if(listener != null) {
        listener.v(first, second, third, fourth, fifth, flag);
      }
    }

    public virtual void OnSegment(System.String first, System.String second, System.String third, byte[] data) {
      if(listener != null) {
        listener.v(first, second, third, data);
      }
    }

    public virtual void OnPayloadChunk(byte[] data, System.String subject, System.String issuer, System.String status, bool[] accept) {
      if(listener != null) {
        listener.d(data, subject, issuer, status, accept);
      }
    }

    public virtual void OnMessageText(System.String text) {
      if(listener != null) {
        listener.p(text);
      }
    }

    public virtual void OnStatus(System.Int32 status) {
      if(listener != null) {
        listener.y(status);
      }
    }

    public virtual void OnLargeSegment(System.Int32 direction, System.Int64 position, System.Int32 length, byte[] data) {
      if(listener != null) {
        listener.W(direction, position, length, data);
      }
    }
  }


  /// <summary>
  /// Same wrapper pattern. Among its defaults, the engine's n setter receives true.
  /// </summary>
  internal class ReceiptParser : ReceiptParserBase, IMetadataSink, System.IDisposable {
    private ReceiptParserEngine engine;
    private IReceiptParserEvents listener;

    public ReceiptParser() : this(null) {
    }

    public ReceiptParser(IReceiptParserEvents handler) : this(handler, null) {
    }

    public ReceiptParser(IReceiptParserEvents handler, object owner) : base() {
      listener = handler;
      try {
        engine = new ReceiptParserEngine(this, (owner == null ? this : owner));
        engine.C("1.0");
        engine.UT("");
        engine.D("");
        engine.n(true);
        engine.s("");
        engine.K("");
        engine.B("");
        engine.Ud(new System.Byte[0]);
        engine.UE("");
        engine.Ul(0);
        engine.Do(3);
        engine.m(60);
        engine.A("");
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    /// <summary>
    /// Items are wrapped in Certificate and go to engine.R.
    /// </summary>
    public void AddItem(System.String encoded) {
      try {
        engine.R(new Certificate(encoded));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AddItemDetails(System.Int32 storeType, System.String store, System.String password, System.String subject) {
      try {
        engine.R(new Certificate(storeType, store, password, subject));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String GetSetting(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public virtual void OnHeader(System.String name, System.Int32 index, System.String value) {
      if(listener != null) {
        listener.M(name, index, value);
      }
    }

    public virtual void OnFlag(System.String name, System.String value, bool flag, System.Int64 size, System.String detail) {
      if(listener != null) {
        listener.J(name, value, flag, size, detail);
      }
    }

    public virtual void OnCode(System.Int32 code) {
      if(listener != null) {
        listener.g(code);
      }
    }

    public virtual void OnMessageNote(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.e(index, text);
      }
    }

    public virtual void OnBinary(System.String name, byte[] data) {
      if(listener != null) {
        listener.I(name, data);
      }
    }

    public virtual void OnIndexedNote(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.G(index, text);
      }
    }

    public virtual void OnFields(System.String first, System.String second, System.String third, byte[] data) {
      if(listener != null) {
        listener.r(first, second, third, data);
      }
    }

    public virtual void OnPayloadChunk(byte[] data, System.String subject, System.String issuer, System.String status, bool[] accept) {
      if(listener != null) {
        listener.h(data, subject, issuer, status, accept);
      }
    }

    public virtual void OnMessageText(System.String text) {
      if(listener != null) {
        listener.I(text);
      }
    }

    public virtual void OnCounter(System.Int32 count) {
      if(listener != null) {
        listener.Q(count);
      }
    }

    public virtual void OnLargeSegment(System.Int32 direction, System.Int64 position, System.Int32 length, byte[] data) {
      if(listener != null) {
        listener.E(direction, position, length, data);
      }
    }
  }


  /// <summary>
  /// Same wrapper pattern, with its own engine defaults and event mapping.
  /// </summary>
  internal class CertificateManager : CertificateManagerBase, IMetadataSink, System.IDisposable {
    private CertificateManagerEngine engine;
    private ICertificateManagerEvents listener;

    public CertificateManager() : this(null) {
    }

    public CertificateManager(ICertificateManagerEvents handler) : this(handler, null) {
    }

    public CertificateManager(ICertificateManagerEvents handler, object owner) : base() {
      listener = handler;
      try {
        engine = new CertificateManagerEngine(this, (owner == null ? this : owner));
        engine.A("");
        engine.t("");
        engine.K("1.0");
        engine.H(0);
        engine.i("3DES");
        engine.J("");
        engine.uT("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
        engine.uM("");
        engine.uS("");
        engine.P(true);
        engine.u("");
        engine.wj("");
        engine.B("");
        engine.ub("sha-256");
        engine.pX(0);
        engine.X(3);
        engine.uJ("");
        engine.po(60);
        engine.e("");
      } catch(ArchiveException) {
      }
    }

    public void Dispose() {
      if(engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    /// <summary>
    /// Items are wrapped in Certificate and go to engine.q.
    /// </summary>
    public void AddItem(System.String encoded) {
      try {
        engine.q(new Certificate(encoded));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public void AddItemDetails(System.Int32 storeType, System.String store, System.String password, System.String subject) {
      try {
        engine.q(new Certificate(storeType, store, password, subject));
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public System.String GetSetting(System.String setting) {
      try {
        return engine.lr(setting);
      } catch(ArchiveException ex) {
        throw new ComponentException(ex);
      }
    }

    public virtual void OnSubject(System.String name, System.Int32 index, System.String value) {
      if(listener != null) {
        listener.m(name, index, value);
      }
    }

    public virtual void OnFlagged(System.String name, System.String value, bool flag, System.Int64 size, System.String detail) {
      if(listener != null) {
        listener.C(name, value, flag, size, detail);
      }
    }

    public virtual void OnCounter(System.Int32 count) {
      if(listener != null) {
        listener.T(count);
      }
    }

    public virtual void OnLabel(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.v(index, text);
      }
    }

    public virtual void OnBytes(System.String name, byte[] data) {
      if(listener != null) {
        listener.u(name, data);
      }
    }

    public virtual void OnNameField(System.Int32 index, System.String text) {
      if(listener != null) {
        listener.l(index, text);
      }
    }

    public virtual void OnPayloadChunk(byte[] data, System.String subject, System.String issuer, System.String status, bool[] accept) {
      if(listener != null) {
        listener.v(data, subject, issuer, status, accept);
      }
    }

    public virtual void OnMessageText(System.String text) {
      if(listener != null) {
        listener.I(text);
      }
    }

    public virtual void OnStatus(System.Int32 status) {
      if(listener != null) {
        listener.U(status);
      }
    }

    /// <summary>
    /// Forwards the four values unchanged to listener.r when a listener exists.
    /// </summary>
    public virtual void OnLargeSegment(System.Int32 direction, System.Int64 position, System.Int32 length, byte[] data) {
      if(listener != null) {
        listener.r(direction, position, length, data);
      }
    }
  }
}
