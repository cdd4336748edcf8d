using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Synorix.NesTracker.Properties;

namespace Synorix.NesTracker.Song {
    internal class NSFSerializer {
        /// <summary>
        /// Sixteen increasing values from 0 to 255, read in the shown code only by PrintGlideTable,
        /// which skips entry 0.
        /// </summary>
        private static int[] scale = new int[16] {
            0, 1, 2, 3, 4, 6, 9, 13, 19, 27, 40, 58, 84, 122, 176, 255
        };
        private readonly BinaryWriter writer;

        /// <summary>
        /// Write seeks backwards to patch pointers and loop bytes, so the stream must support Seek.
        /// </summary>
        public NSFSerializer(Stream stream) {
            writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Writes the whole image in one call, in this order: engine, data header, patterns,
        /// sequence, instruments, samples.
        /// </summary>
        public void Write(Project project) {
            var asciiEncoding = new ASCIIEncoding();
            var file = Resources.nesengine;
            var sname = asciiEncoding.GetBytes(project.Header.SongName);
            var cname = asciiEncoding.GetBytes(project.Header.ComposerName);
            var coname = asciiEncoding.GetBytes(project.Header.Copyright);
            Array.ConstrainedCopy(sname, 0, file, 14, sname.Length);
            Array.ConstrainedCopy(cname, 0, file, 46, cname.Length);
            Array.ConstrainedCopy(coname, 0, file, 78, coname.Length);
            writer.Write(file);
            // Stream position right after the engine; every header slot below is addressed as
            // dataStart plus a fixed offset.
            var dataStart = writer.BaseStream.Position;
            // CPU address of dataStart, with the engine mapped at 0x8000 and its 128-byte header
            // not mapped. With a 0x1000-byte image, data starts at 0x8000 + 0x1000 - 128 = 0x8F80.
            var startAddress = (ushort)(0x8000 + file.Length - 128);
            // Both are indexed by project pattern number. patternTable maps a pattern to a compact
            // id counting only non-empty patterns, or to 0xFF when it is empty; since patId
            // advances once per pattern, slot i always belongs to pattern i. Each channelData byte
            // collects flag bits for one pattern and channel.
            var patternTable = new byte[100];
            var channelData = new byte[100, 5];
            byte patId = 0;
            byte nextPat = 0;
            // rInsts maps an instrument number to a compact index in order of first use, with 0xFF
            // meaning unused, and fInsts maps back.
            var rInsts = new byte[26];
            var fInsts = new byte[26];
            byte instCount = 0;
            for (var i = 0; i < 26; i++) {
                rInsts[i] = 0xFF;
            }
            // First pass: numbers instruments and non-empty patterns, sets 0x80 on channels that
            // hold any data, and sets 0x10 on channel 4 when some row changes speed.
            for (var i = 0; i < project.Patterns.Length; i++) {
                var pattern = project.Patterns[i];
                if (pattern.IsEmpty) {
                    patternTable[patId++] = 0xFF;
                } else {
                    for (var j = 0; j < pattern.Length; j++) {
                        for (var k = 0; k < 5; k++) {
                            var cell = pattern.GetCell(k, j);
                            // If instrument 5 appears first and then instrument 2, rInsts[5] = 0,
                            // rInsts[2] = 1, fInsts starts {5, 2} and instCount = 2.
                            if (cell != null && cell.Instrument != -1 && rInsts[cell.Instrument] == 0xFF) {
                                rInsts[cell.Instrument] = instCount;
                                fInsts[instCount] = (byte)cell.Instrument;
                                instCount++;
                            }
                            if (cell != null && !cell.IsEmpty) {
                                channelData[i, k] |= 0x80;
                            }
                        }
                    }
                    for (var j = 0; j < pattern.Length; j++) {
                        // A cut row ends the pattern (see GetPatternLength) rather than changing
                        // speed, so only non-empty, non-cut settings set 0x10; one such row is
                        // enough, hence the break.
                        if (!pattern.SpeedSettings[j].IsEmpty && !pattern.SpeedSettings[j].IsCut) {
                            channelData[i, 4] |= 0x10;
                            break;
                        }
                    }
                    // The compact id is the number of non-empty patterns before this one.
                    patternTable[patId++] = nextPat++;
                }
            }
            // The data header starts with the initial speed byte and one default instrument per
            // channel, stored as its compact index.
            var instHeaders = new byte[5];
            writer.Write((byte)project.initialSpeed);
            for (var i = 0; i < 5; i++) {
                // GetMostUsedInstrument returns 0 for a channel with no instruments, so that
                // channel's default becomes rInsts[0], which stays 0xFF unless instrument 0 is
                // used somewhere.
                instHeaders[i] = rInsts[GetMostUsedInstrument(project, i)];
                writer.Write(instHeaders[i]);
            }
            // Skips the pointers at dataStart+6, +8 and +10 and one two-byte pointer per non-empty
            // pattern from dataStart+12; WriteCurPointerAddress fills them later.
            writer.BaseStream.Seek(6 + nextPat * 2, SeekOrigin.Current);
            // Second pass: sets 0x01 when a row sets an instrument other than the channel default,
            // 0x02 when any volume is set and 0x04 when any delay is set. Empty patterns are
            // skipped through their 0xFF table entry.
            for (var i = 0; i < project.Patterns.Length; i++) {
                if (patternTable[i] == 0xFF) {
                    continue;
                }
                var pattern = project.Patterns[i];
                for (var j = 0; j < pattern.Length; j++) {
                    for (var k = 0; k < 5; k++) {
                        var cell = pattern.GetCell(k, j);
                        // An instrument equal to the channel default needs no stream, since
                        // decoding starts from that default.
                        if (cell.Instrument != -1 && rInsts[cell.Instrument] != instHeaders[k]) {
                            channelData[i, k] |= 0x01;
                        }
                        if (cell.Volume != -1) {
                            channelData[i, k] |= 0x02;
                        }
                        if (cell.Delay != 0) {
                            channelData[i, k] |= 0x04;
                        }
                    }
                }
            }
            // Third pass: each non-empty pattern is written as a length byte, then a header per
            // channel with the row-0 values and run lengths, then the packed rows from row 1 on.
            for (var i = 0; i < project.Patterns.Length; i++) {
                if (patternTable[i] == 0xFF) {
                    continue;
                }
                var pattern = project.Patterns[i];
                // Rows after the first cut row are not written.
                var patLength = GetPatternLength(pattern);
                // Points this pattern's slot, at dataStart + 12 + 2 × compact id, at the current
                // position before any of the pattern is written.
                WriteCurPointerAddress(12 + (patternTable[i] * 2) + dataStart, dataStart, startAddress);
                writer.Write((byte)patLength);
                // Per-channel run state: lastNote, lastInst and lastSpeed hold the previous value
                // for delta or change tests, and each last...Length counts the rows still covered
                // by the current run before a new entry is due.
                var cData = new CompressedData();
                var lastNote = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                var lastLength = new byte[5];
                // Instruments start from the channel defaults in the data header, so a row
                // repeating the default counts as no change.
                var lastInst = (byte[])instHeaders.Clone();
                var lastInstLength = new byte[5];
                var lastVolLength = new byte[5];
                var lastDelLength = new byte[5];
                var lastSpeedLength = (byte)0;
                var lastSpeed = (byte)project.initialSpeed;
                // A channel without 0x80 gets only its flag byte. The others get flags, the row-0
                // note and the number of following rows with no note, then the same value and run
                // pair for each stream their flags enable.
                for (var j = 0; j < 5; j++) {
                    if ((channelData[i, j] & 0x80) != 0) {
                        var cell = pattern.GetCell(j, 0);
                        // An empty first note stays 0xFF and a note-off becomes 0xFE; a real note
                        // also sets 0x08 before the flag byte is written.
                        if (!cell.Note.IsEmpty()) {
                            if (cell.Note.IsNoteOff()) {
                                lastNote[j] = 0xFE;
                            } else {
                                channelData[i, j] |= 0x08;
                                // Channels 3 and 4 keep only the low 4 bits of the note number.
                                lastNote[j] = (byte)(j >= 3 ? cell.Note.Number & 0x0F : cell.Note.Number);
                            }
                        }
                        writer.Write(channelData[i, j]);
                        writer.Write(lastNote[j]);
                        // Counts the following empty rows, bounded only by patLength: rows 1 and 2
                        // empty with a note on row 3 gives 2.
                        byte length = 0;
                        while (length + 1 < patLength && pattern.GetCell(j, length + 1).Note.IsEmpty()) {
                            length++;
                        }
                        writer.Write(length);
                        lastLength[j] = length;
                        if ((channelData[i, j] & 0x1) != 0) {
                            // On row 0, no instrument or the current one writes the current
                            // (default) instrument.
                            if (cell.Instrument == -1 || rInsts[cell.Instrument] == lastInst[j]) {
                                writer.Write(lastInst[j]);
                            } else {
                                writer.Write((byte)rInsts[cell.Instrument]);
                                lastInst[j] = (byte)rInsts[cell.Instrument];
                            }
                            length = 0;
                            while (length + 1 < patLength && (pattern.GetCell(j, length + 1).Instrument == -1
                                                              || rInsts[
                                                                  pattern.GetCell(j, length + 1).Instrument] == lastInst[
                                                                  j])) {
                                length++;
                            }
                            writer.Write(length);
                            lastInstLength[j] = length;
                        }
                        // An unset volume on row 0 is written as 0xFF.
                        if ((channelData[i, j] & 0x2) != 0) {
                            byte vol;
                            if (cell.Volume != -1) {
                                vol = (byte)cell.Volume;
                            } else {
                                vol = 0xFF;
                            }
                            writer.Write(vol);
                            length = 0;
                            while (length + 1 < patLength && pattern.GetCell(j, length + 1).Volume == -1) {
                                length++;
                            }
                            writer.Write(length);
                            lastVolLength[j] = length;
                        }
                        if ((channelData[i, j] & 0x4) != 0) {
                            writer.Write((byte)cell.Delay);
                            length = 0;
                            while (length + 1 < patLength && pattern.GetCell(j, length + 1).Delay == 0) {
                                length++;
                            }
                            writer.Write(length);
                            lastDelLength[j] = length;
                        }
                    } else {
                        writer.Write(channelData[i, j]);
                    }
                }
                // The speed stream is enabled by channel 4's flags; row 0 uses its own setting or,
                // if that is empty, the project's initial speed.
                if ((channelData[i, 4] & 0x10) != 0) {
                    if (!pattern.SpeedSettings[0].IsEmpty) {
                        lastSpeed = (byte)pattern.SpeedSettings[0].Speed;
                    }
                    writer.Write(lastSpeed);
                    byte length = 0;
                    while (length + 1 < patLength && (pattern.SpeedSettings[length + 1].IsEmpty
                                                      || pattern.SpeedSettings[length + 1].IsCut)) {
                        length++;
                    }
                    writer.Write(length);
                    lastSpeedLength = length;
                }
                // Rows from 1 on: for each row, channels 0 to 4 in turn emit their note,
                // instrument, volume and delay entries, then the speed entry follows, all into one
                // CompressedData, so a reader must consume them in this same order. A stream emits
                // only when its run counter is 0; otherwise the counter is decremented.
                for (var j = 1; j < patLength; j++) {
                    for (var k = 0; k < 5; k++) {
                        if ((channelData[i, k] & 0x80) != 0) {
                            var cell = pattern.GetCell(k, j);
                            // With a counter of 2 from row 0, rows 1 and 2 only count down (2, 1,
                            // 0) and row 3 emits. An empty row at counter 0 emits a skip entry
                            // whose run covers at most 15 following empty rows, so a longer gap
                            // takes several skip entries.
                            if (lastLength[k] == 0) {
                                if (cell.Note.IsEmpty()) {
                                    byte length = 0;
                                    while (length < 15 && length + j + 1 < patLength
                                           && pattern.GetCell(k, length + j + 1).Note.IsEmpty()) {
                                        length++;
                                    }
                                    cData.Write4Bit(true, length);
                                    lastLength[k] = length;
                                } else {
                                    byte note;
                                    if (cell.Note.IsNoteOff()) {
                                        note = 0xFE;
                                    } else {
                                        note = (byte)(k >= 3 ? cell.Note.Number & 0x0F : cell.Note.Number);
                                    }
                                    // Notes are stored as a signed change from the previous note;
                                    // a change outside -7..7 is escaped with the full byte (see
                                    // Write4Bit).
                                    cData.Write4Bit(false, note, lastNote[k]);
                                    lastNote[k] = note;
                                }
                            } else {
                                lastLength[k]--;
                            }
                            if ((channelData[i, k] & 0x01) != 0) {
                                if (lastInstLength[k] == 0) {
                                    // No instrument, or the same compact index as the current one,
                                    // counts as an empty row for this stream.
                                    if (cell.Instrument == -1 || rInsts[cell.Instrument] == lastInst[k]) {
                                        byte length = 0;
                                        while (length < 15 && length + j + 1 < patLength
                                               && (pattern.GetCell(k, length + j + 1).Instrument == -1
                                                   || rInsts[pattern.GetCell(k, length + j + 1).Instrument]
                                                   == lastInst[k])) {
                                            length++;
                                        }
                                        cData.Write4Bit(true, length);
                                        lastInstLength[k] = length;
                                    } else {
                                        // Value entries keep only the low 4 bits, so compact
                                        // instrument indices, volumes and delays are stored as 0
                                        // to 15.
                                        cData.Write4Bit(false, (byte)rInsts[cell.Instrument]);
                                        lastInst[k] = (byte)rInsts[cell.Instrument];
                                    }
                                } else {
                                    lastInstLength[k]--;
                                }
                            }
                            if ((channelData[i, k] & 0x02) != 0) {
                                if (lastVolLength[k] == 0) {
                                    if (cell.Volume == -1) {
                                        byte length = 0;
                                        while (length < 15 && length + j + 1 < patLength
                                               && pattern.GetCell(k, length + j + 1).Volume == -1) {
                                            length++;
                                        }
                                        cData.Write4Bit(true, length);
                                        lastVolLength[k] = length;
                                    } else {
                                        // A value entry sets no run counter, so the next row is
                                        // checked again.
                                        cData.Write4Bit(false, (byte)cell.Volume);
                                    }
                                } else {
                                    lastVolLength[k]--;
                                }
                            }
                            if ((channelData[i, k] & 0x04) != 0) {
                                if (lastDelLength[k] == 0) {
                                    if (cell.Delay == 0) {
                                        byte length = 0;
                                        while (length < 15 && length + j + 1 < patLength
                                               && pattern.GetCell(k, length + j + 1).Delay == 0) {
                                            length++;
                                        }
                                        cData.Write4Bit(true, length);
                                        lastDelLength[k] = length;
                                    } else {
                                        cData.Write4Bit(false, (byte)cell.Delay);
                                    }
                                } else {
                                    lastDelLength[k]--;
                                }
                            }
                        } else if (j == 0) {
                            writer.Write(channelData[i, k]);
                        }
                    }
                    if ((channelData[i, 4] & 0x10) != 0) {
                        if (lastSpeedLength == 0) {
                            if (pattern.SpeedSettings[j].IsEmpty || pattern.SpeedSettings[j].IsCut) {
                                byte length = 0;
                                while (length < 15 && length + j + 1 < patLength
                                       && (pattern.SpeedSettings[length + j + 1].IsEmpty
                                           || pattern.SpeedSettings[length + j + 1].IsCut)) {
                                    length++;
                                }
                                cData.Write4Bit(true, length);
                                lastSpeedLength = length;
                            } else {
                                // Speed, like notes, is stored as a change from the previous
                                // speed.
                                cData.Write4Bit(false, (byte)pattern.SpeedSettings[j].Speed, lastSpeed);
                                lastSpeed = (byte)pattern.SpeedSettings[j].Speed;
                            }
                        } else {
                            lastSpeedLength--;
                        }
                    }
                }
                // Each pattern gets a fresh CompressedData, so its packed rows follow its own
                // channel headers.
                cData.WriteBuffer(writer);
            }
            // Points the sequence slot at dataStart+6 to the current position.
            WriteCurPointerAddress(dataStart + 6, dataStart, startAddress);
            // The count stops at the first -1 and passes over -100 entries. The count and the loop
            // start are both stored with 2 added, so 4 entries with loop start 1 write 6 and 3.
            var seqRealLength = GetRealSequenceLength(project.Sequence);
            writer.Write((byte)(seqRealLength + 2));
            writer.Write((byte)(project.Sequence.GetLoopStart() + 2));
            // Writes the compact id of each entry, skipping -1 and -100.
            for (var i = 0; i < project.Sequence.Length; i++) {
                var seq = project.Sequence.GetValueAt(i);
                if (seq == -1 || seq == -100) {
                    continue;
                }
                writer.Write(patternTable[seq]);
            }
            // Instrument block: a table of instCount one-byte offsets, measured from the table's
            // start, followed by each instrument's command bytes in compact-index order.
            WriteCurPointerAddress(dataStart + 8, dataStart, startAddress);
            var lastAddr = writer.BaseStream.Position;
            // Skips the offset table so the first instrument starts right after it.
            writer.BaseStream.Seek(instCount, SeekOrigin.Current);
            for (var i = 0; i < instCount; i++) {
                // Fills table slot i with the distance from the table start to this instrument's
                // first byte; the first instrument's offset equals instCount.
                WriteCurPointerByte(lastAddr + i, lastAddr);
                WriteInstrument(project.Instruments[fInsts[i]]);
            }
            // Sample block: for each group of up to eight samples, a loop-flag byte and then a
            // bank offset byte and a length byte per sample; the sample data follows after
            // padding.
            WriteCurPointerAddress(dataStart + 10, dataStart, startAddress);
            // Sample Data
            var headerLength = (project.Samples.Length * 2)
                               + Math.Ceiling(project.Samples.Length / 8.0D);
            byte loopByte = 0;
            var loopStayPos = writer.BaseStream.Position;
            // CPU address just past the sample header. headerLength counts two bytes per sample
            // plus one loop byte per started group of eight, so 10 samples give 20 + 2 = 22.
            var sampleBase = (ushort)(headerLength + loopStayPos - 128 + 0x8000);
            // Samples are addressed as 0xC000 + 64 × offset, and the first offset is the next
            // 64-byte boundary at or after sampleBase. For sampleBase 0xC010, ceil(16 / 64) = 1,
            // so data starts at 0xC040.
            var sampleBankOffset = sampleBase < 0xC000 ? (byte)0 : (byte)Math.Ceiling((sampleBase - 0xC000) / 64.0D);
            // Padding written before the first sample so that it lands on that boundary: 0xC040 -
            // 0xC010 = 48 bytes in the example.
            var bankOffsetBytes = (sampleBankOffset * 64) + 0xC000 - sampleBase;
            // Reserves the first group's loop-flag byte, patched once its samples are known.
            writer.Write((byte)0x00);
            var sampleCount = 0;
            for (var i = 0; i < project.Samples.Length; i++) {
                var s = project.Samples[i];
                // Length byte L such that 16 × L + 1 covers the size: a 100-byte sample gives
                // ceil(99 / 16) = 7, that is 113 bytes.
                var length = (byte)Math.Ceiling((s.Size - 1) / 16.0D);
                writer.Write(sampleBankOffset);
                writer.Write(length);
                // Each sample takes whole 64-byte blocks, so the offset advances by ceil(100 / 64)
                // = 2 in the same example.
                sampleBankOffset += (byte)Math.Ceiling(s.Size / 64.0D);
                // Sample i sets bit i mod 8 of its group's loop byte when it loops.
                loopByte |= (byte)(s.Loop ? 1 << (i & 7) : 0);
                // After a group's eighth sample, writes the finished loop byte back at loopStayPos
                // and returns to the end.
                if (i % 8 == 7) {
                    var temp = writer.BaseStream.Position;
                    writer.BaseStream.Seek(loopStayPos, SeekOrigin.Begin);
                    writer.Write(loopByte);
                    writer.BaseStream.Seek(temp, SeekOrigin.Begin);
                    loopStayPos = temp;
                    loopByte = 0;
                    // Reserves the next eight samples' loop-flag byte, counted in headerLength.
                    if (i + 1 < project.Samples.Length) {
                        writer.Write((byte)0x00);
                    }
                }
                if (length > 0) {
                    sampleCount++;
                }
            }
            // Patches the last group's loop byte when that group holds fewer than eight samples.
            if (project.Samples.Length % 8 != 0) {
                var temp = writer.BaseStream.Position;
                writer.BaseStream.Seek(loopStayPos, SeekOrigin.Begin);
                writer.Write(loopByte);
                writer.BaseStream.Seek(temp, SeekOrigin.Begin);
            }
            // Sample data is written only if some sample has a nonzero length byte. Each sample is
            // followed by zeros up to a multiple of 64 bytes, 28 after a 100-byte sample, matching
            // the offsets counted above.
            if (sampleCount > 0) {
                writer.Write(new byte[bankOffsetBytes]);
                for (var i = 0; i < project.Samples.Length; i++) {
                    writer.Write(project.Samples[i].DmcData);
                    if ((project.Samples[i].Size & 0x3F) != 0) {
                        writer.Write(new byte[64 - (project.Samples[i].Size & 0x3F)]);
                    }
                }
            }
        }

        /// <summary>
        /// Packs each command into one byte, with the command code in the low 4 bits and the
        /// argument in the high 4 bits. It skips empty entries and zero-length waits and ends the
        /// list with 0x00.
        /// </summary>
        private void WriteInstrument(Instrument inst) {
            foreach (var element in inst.CommandList) {
                if (element.IsEmpty) {
                    continue;
                }
                if (element.Cmd == InstrumentCommand.Wait && element.Arg == 0) {
                    continue;
                }
                writer.Write((byte)((int)element.Cmd | (element.Arg << 4)));
            }
            writer.Write((byte)0x00);
        }

        /// <summary>
        /// Counts sequence entries up to the first -1, passing over -100: {0, 1, -100, 2, -1, 3}
        /// gives 3.
        /// </summary>
        private byte GetRealSequenceLength(Sequence sequence) {
            byte length = 0;
            for (var i = 0; i < sequence.Length; i++) {
                if (sequence.GetValueAt(i) == -1) {
                    return length;
                }
                if (sequence.GetValueAt(i) == -100) {
                    continue;
                }
                length++;
            }
            return length;
        }

        /// <summary>
        /// Counts instrument uses in one channel over all patterns, including ones the sequence
        /// never plays. It returns the first instrument to reach the highest count, or 0 when that
        /// channel has no instruments.
        /// </summary>
        private int GetMostUsedInstrument(Project project, int channelNum) {
            IDictionary<int, int> dict = new Dictionary<int, int>();
            var mostUsed = 0;
            var mostUsedCount = 0;
            foreach (var pattern in project.Patterns) {
                for (var i = 0; i < pattern.Length; i++) {
                    var cell = pattern.GetCell(channelNum, i);
                    if (cell.IsEmpty || cell.Instrument == -1) {
                        continue;
                    }
                    int count;
                    dict.TryGetValue(cell.Instrument, out count);
                    count++;
                    dict[cell.Instrument] = count;
                    if (count > mostUsedCount) {
                        mostUsed = cell.Instrument;
                        mostUsedCount = count;
                    }
                }
            }
            return mostUsed;
        }

        /// <summary>
        /// Backpatches a one-byte offset: writes the current position minus start at pos, then
        /// seeks back, so the writer ends where it was.
        /// </summary>
        private void WriteCurPointerByte(long pos, long start) {
            var curPos = writer.BaseStream.Position;
            writer.BaseStream.Seek(pos, SeekOrigin.Begin);
            writer.Write((byte)(curPos - start));
            writer.BaseStream.Seek(curPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Backpatches a two-byte CPU address at pos: the current position's distance from start
        /// plus startAddress, little-endian as BinaryWriter writes it. 0x40 bytes past dataStart
        /// with startAddress 0x8F80 gives 0x8FC0.
        /// </summary>
        private void WriteCurPointerAddress(long pos, long start, ushort startAddress) {
            var curPos = writer.BaseStream.Position;
            writer.BaseStream.Seek(pos, SeekOrigin.Begin);
            writer.Write((ushort)(curPos - start + startAddress));
            writer.BaseStream.Seek(curPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Rows up to and including the first cut row, so a cut on row 31 gives 32; with no cut,
        /// the full pattern length.
        /// </summary>
        private int GetPatternLength(Pattern pattern) {
            for (var i = 0; i < pattern.Length; i++) {
                if (pattern.SpeedSettings[i].IsCut) {
                    return i + 1;
                }
            }
            return pattern.Length;
        }

        // デバッグ用関数
        private static void PrintPitchTable() {
            // Prints 8 lines of 12 values as .word rows. Pitch index 33 is taken as 440 Hz and
            // each step scales the frequency by 2^(1/12); each value is 1789772.5 divided by 8
            // times that frequency, truncated, so index 33 gives 508.
            var freqCenter = 33;
            for (var i = 0; i < 8; i++) {
                Console.Out.Write(".word ");
                for (var j = 0; j < 12; j++) {
                    var pitch = j + (i * 12);
                    var calc = (((1789772.5d / (440.0d * Math.Pow(2.0d, (pitch - freqCenter) / 12.0d))) / 8));
                    Console.Out.Write((int)calc + ", ");
                }
                Console.Out.WriteLine("");
            }
        }

        /// <summary>
        /// Prints two tables of 8 rows by 15 bytes from scale[1..15]. The first holds the high byte
        /// and the second the low byte of scale[j] times a row factor: 8, 4 and 2 for rows 0 to 2,
        /// and 256, 128, 64, 32 and 16 for rows 3 to 7. For scale[15] = 255 in row 0, 255 × 8 =
        /// 0x07F8, printed as 7 and 248.
        /// </summary>
        private static void PrintGlideTable() {
            for (var i = 0; i < 8; i++) {
                Console.Out.Write(".byte ");
                for (var j = 1; j < 16; j++) {
                    if (i < 3) {
                        Console.Write((scale[j] >> (5 + i)));
                    } else {
                        Console.Write((scale[j] >> (i - 3)));
                    }
                    if (j < 15) {
                        Console.Out.Write(", ");
                    }
                }
                Console.Out.WriteLine("");
            }
            for (var i = 0; i < 8; i++) {
                Console.Out.Write(".byte ");
                for (var j = 1; j < 16; j++) {
                    if (i < 3) {
                        Console.Write(((scale[j] << (3 - i)) & 0xFF));
                    } else {
                        Console.Write(((scale[j] << (11 - i)) & 0xFF));
                    }
                    if (j < 15) {
                        Console.Out.Write(", ");
                    }
                }
                Console.Out.WriteLine("");
            }
        }

        /// <summary>
        /// Packs entries in groups of eight: a header byte whose bit n is 1 for a value entry and 0
        /// for a skip, then one byte per two 4-bit entries, with even entries in the low nibble and
        /// odd ones in the high nibble. A full byte escaped by Write4Bit is appended right after
        /// the nibble byte that holds its marker.
        /// </summary>
        private class CompressedData {
            /// <summary>
            /// Fixed capacity: one pattern's packed rows must fit in 0x2800 bytes.
            /// </summary>
            private readonly byte[] buffer = new byte[0x2800];
            /// <summary>
            /// Starting at 8, as if a group were full, makes the first write open a header byte.
            /// </summary>
            private byte headerCount4 = 8;
            private int length;
            private int headerPos4;
            private int bytePos4;

            /// <summary>
            /// Stores value - previous as a signed nibble when it lies in -7..7. Otherwise it
            /// writes the escape nibble 8, which no in-range change produces because -8 is
            /// excluded, and appends the full value. Going from 40 to 43 stores 3; going from 40 to
            /// 60 stores 8 and then 60.
            /// </summary>
            public void Write4Bit(bool skip, byte value, byte previous) {
                CheckPosition4Bit();
                var diff = (sbyte)(value - previous);
                UpdateHeader4Bit(skip);
                if (diff < -7 || diff > 7) {
                    buffer[bytePos4] |= (byte)(0x08 << ((headerCount4 & 1) != 0 ? 4 : 0));
                    buffer[length++] = value;
                } else {
                    buffer[bytePos4] |= (byte)((diff & 0x0F) << ((headerCount4 & 1) != 0 ? 4 : 0));
                }
                headerCount4++;
            }

            /// <summary>
            /// Writes the low 4 bits of value as one entry, either a skip run length or a plain
            /// value.
            /// </summary>
            public void Write4Bit(bool skip, byte value) {
                CheckPosition4Bit();
                UpdateHeader4Bit(skip);
                buffer[bytePos4] |= (byte)((value & 0x0F) << ((headerCount4 & 1) != 0 ? 4 : 0));
                headerCount4++;
            }

            /// <summary>
            /// Copies only the filled part of the buffer.
            /// </summary>
            public void WriteBuffer(BinaryWriter writer) {
                writer.Write(buffer, 0, length);
            }

            /// <summary>
            /// An even entry count opens a new nibble byte at the end. A count of 8 then turns that
            /// byte into the next header and opens the nibble byte after it. On a new object, the
            /// first call puts the header at 0 and the nibble byte at 1, leaving length at 2.
            /// </summary>
            private void CheckPosition4Bit() {
                if ((headerCount4 & 1) == 0) {
                    bytePos4 = length;
                    length++;
                }
                if (headerCount4 == 0x08) {
                    headerPos4 = bytePos4;
                    bytePos4++;
                    length++;
                    headerCount4 = 0;
                }
            }

            /// <summary>
            /// Sets bit headerCount4 of the current header for a value entry and leaves it 0 for a
            /// skip.
            /// </summary>
            private void UpdateHeader4Bit(bool skip) {
                buffer[headerPos4] |= (byte)((skip ? 0 : 1) << headerCount4);
            }
        }
    }
}
