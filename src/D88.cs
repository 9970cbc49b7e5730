/*
 * Reads and rewrites D88 floppy disk images held in a byte array, where several disks may be
 * stored back to back. Each disk starts with a 688-byte header that holds the media byte at 0x1B,
 * the disk size at 0x1C and a table of 164 track offsets at 0x20. Every query walks down from the
 * start of the array: disk count, then disk offset and size, then the track table, then the
 * 16-byte sector headers inside a track. Each higher call therefore repeats the lower checks and
 * returns -1 or false when any bound fails. The write helpers copy file bytes sector by sector
 * across tracks and record the span they touched in shared static fields. ExpandTrack rebuilds one
 * track and shifts the later track offsets and the disk size by the change in length.
 */
namespace D88CS
{
    using System;
    using System.Collections.Generic;
    public static class D88
    {
        /// <summary>
        /// Values match the media byte at header offset 0x1B. The 1D/1DD values are never returned
        /// by D88GetMediaType; callers pass them as D88Type, where they select an 8-byte step
        /// through the track table.
        /// </summary>
        public enum DiskType
        {
            Disk2D = 0x00,
            Disk2DD = 0x10,
            Disk2HD = 0x20,
            Disk1D = 0x60,
            Disk1DD = 0x66,
            Unknown = -1
        }
        /// <summary>
        /// These fields are set by D88WriteAllByte and D88WriteByte. SectorTotal counts the sectors
        /// written, TrackStart/SectorStart give where writing began, TrackEnd/SectorEnd give the
        /// last sector filled, and NextTrack/NextSector give the position after it, wrapping to
        /// sector 1 of the next track. Being static, they are overwritten by each write call.
        /// </summary>
        static public int SectorTotal;
        static public int TrackStart;
        static public int SectorStart;
        static public int TrackEnd;
        static public int SectorEnd;
        static public int NextTrack;
        static public int NextSector;
        //作成ディスク数
        public static int D88GetDiskCount(ref byte[] SrcDsk)
        {
            int DiskCount = 0;
            // An image no longer than the 688-byte header cannot hold even one disk.
            if ( SrcDsk.Length <= 688)
            {
                return -1;
            }
            long ofs = 0;
            // Walks the stored disks by their own size fields. Each size must exceed the header
            // and fit in the array, so a trailing fragment or a corrupt size makes the whole
            // result -1 rather than a partial count. Example: two disks of 0x55EB0 bytes in a
            // 0xABD60-byte array give 2.
            while (ofs < SrcDsk.Length)
            {
                // The size field occupies bytes 0x1C..0x1F, so ofs+31 must lie inside the array
                // before it is read.
                if (ofs + 31 >= SrcDsk.Length)
                {
                    return -1;
                }
                // Read as unsigned, so a value with the high bit set becomes a very large size and
                // fails the fit check below instead of turning negative.
                long DiskSize = BitConverter.ToUInt32(SrcDsk, (int)ofs + 0x1C);
                if (DiskSize <= 688)
                {
                    return -1;
                }
                if (SrcDsk.Length < ofs + DiskSize)
                {
                    return -1;
                }
                DiskCount++;
                ofs += DiskSize;
            }

            return DiskCount;
        }
        //メディアの種類取得
        public static DiskType D88GetMediaType(ref byte[] SrcDsk)
        {
            // Only the first disk's media byte is examined, however many disks the image holds.
            if (SrcDsk.Length <= 688)
            {
                return DiskType.Unknown;
            }
            if (SrcDsk[0x1B] == (int)DiskType.Disk2D)
            {
                return DiskType.Disk2D;
            }
            if (SrcDsk[0x1B] == (int)DiskType.Disk2DD)
            {
                return DiskType.Disk2DD;
            }
            if (SrcDsk[0x1B] == (int)DiskType.Disk2HD)
            {
                return DiskType.Disk2HD;
            }
            return DiskType.Unknown;
        }
        //ディスクのオフセット取得
        public static int D88GetDiskOffset(ref byte[] SrcDsk, int Disk)
        {
            // Disk is 1-based. The first disk starts at offset 0, so the loop below adds up the
            // sizes of the Disk-1 disks that precede the requested one.
            if (Disk < 1)
            {
                return -1;
            }
            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int ofs = 0;
            for (int i = 0; i < Disk - 1; i++)
            {
                if ((ofs + 31) >= SrcDsk.Length)
                {
                    return -1;
                }
                // Here the size is read as a signed value and limited to 0..2 MiB before it is
                // added to the offset.
                int DiskSize = BitConverter.ToInt32(SrcDsk, ofs + 0x1C);
                if (DiskSize < 0 || DiskSize > 2 * 1024 * 1024)
                {
                    return -1;
                }
                if (SrcDsk.Length < ofs + DiskSize)
                {
                    return -1;
                }
                ofs += DiskSize;

            }
            return ofs;

        }
        //ディスクサイズの取得
        public static int D88GetDiskSize(ref byte[] SrcDsk, int Disk)
        {
            if (Disk < 1)
            {
                return -1;
            }
            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            // Reuses the offset walk, then reads this disk's own size field and applies the same
            // 0..2 MiB and fit checks.
            int ofs = D88GetDiskOffset(ref SrcDsk, Disk);
            if (ofs == -1)
            {
                return -1;
            }
            if ((ofs + 31) >= SrcDsk.Length)
            {
                return -1;
            }
            int DiskSize = BitConverter.ToInt32(SrcDsk, ofs + 0x1C);
            if (DiskSize < 0 || DiskSize > 2 * 1024 * 1024)
            {
                return -1;
            }
            if (SrcDsk.Length < ofs + DiskSize)
            {
                return -1;
            }

            return DiskSize;
        }
        //片面両面取得
        //戻り値：片面:1 両面:2
        public static int D88GetSideCount(ref byte[] SrcDsk, int Disk)
        {
            if (Disk < 1)
            {
                return -1;
            }
            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int ofs = D88GetDiskOffset(ref SrcDsk, Disk);
            if (ofs == -1)
            {
                return -1;
            }
            // A disk no larger than its header has no track table entries to inspect.
            if (D88GetDiskSize(ref SrcDsk,Disk) <= 688)
            {
                return -1;
            }
            int SecondSideTracks = 0;
            // Only odd table entries are inspected: indexes 1, 3, ..., 163, which is 82 entries.
            // Any non-zero one counts as second-side data, so the result is 2.
            for (int i = 1; i < 164; i += 2)
            {
                if (BitConverter.ToUInt32(SrcDsk, ofs + 0x20 + 4 * i) != 0)
                {
                    SecondSideTracks++;
                }
            }
            if (SecondSideTracks == 0)
            {
                return 1;
            }
            if (SecondSideTracks > 0)
            {
                return 2;
            }
            return -1;
        }
        //トラック数取得
        //戻り値：トラック数
        public static int D88GetTrackCount(ref byte[] SrcDsk, int Disk, int D88Type)
        {
            if (Disk < 1)
            {
                return -1;
            }
            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int ofs = D88GetDiskOffset(ref SrcDsk, Disk);
            if (ofs == -1)
            {
                return -1;
            }
            int DiskSize = D88GetDiskSize(ref SrcDsk, Disk);
            if (DiskSize <= 688)
            {
                return -1;
            }
            // The result is the highest non-zero table index plus one. If no odd index was used,
            // the image is taken as single-sided and the count is halved, rounding up. Example:
            // last used entry 79 with odd entries present gives 80; last used entry 78 with only
            // even entries gives (79+1)/2 = 40.
            int TrackCount = 0;
            uint TableOfs;
            int MaxTrack = 0;
            bool SingleSided = true;
            for (int i = 0; i < 164; i++)
            {
                // For 1D/1DD only even table entries are read, matching the 8-byte step these
                // types use when looking up a track.
                if (D88Type == (int)DiskType.Disk1D || D88Type == (int)DiskType.Disk1DD)
                {
                    if ((i&1)==0)
                    {
                    TableOfs = BitConverter.ToUInt32(SrcDsk, ofs + 0x20 + 4 * i);
                    // A table entry that points at or past the disk size rejects the whole disk.
                    if (TableOfs>=DiskSize)
                    {
                        return -1;
                    }
                    if (TableOfs!=0)
                    {
                       MaxTrack=i;
                    }
                    if ((TableOfs!=0) && ((i&1)== 1))
                    {
                            SingleSided = false;
                    }
                    }

                }
                else
                {

                TableOfs = BitConverter.ToUInt32(SrcDsk, ofs + 0x20 + 4 * i);
                if (TableOfs>=DiskSize)
                    {
                        return -1;
                    }
                if (TableOfs!=0)
                    {
                       MaxTrack=i;
                    }
                if ((TableOfs!=0)&&((i&1)== 1))
                    {
                            SingleSided = false;
                    }
                }
            }
            TrackCount=MaxTrack+1;
            if (SingleSided)
            {
                TrackCount=(TrackCount+1)/2;
            }

            if (TrackCount == 0)
            {
                return -1;
            }
            return TrackCount;
        }
        //1D/1DDの場合はセクタは3D/3DD
        //トラックのセクタ数を返す
        public static int D88GetSectorCount(ref byte[] SrcDsk, int Disk, int Track, int D88Type)
        {
            if (Disk < 1)
            {
                return -1;
            }
            // Track indexes the track table, whose 164 entries span both sides.
            if (Track < 0 || Track > 163)
            {
                return -1;
            }
            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int ofs = D88GetDiskOffset(ref SrcDsk, Disk);
            if (ofs == -1)
            {
                return -1;
            }
            int MaxTrack = D88GetTrackCount(ref SrcDsk, Disk, D88Type);
            // MaxTrack comes from D88GetTrackCount, which has already been halved for single-sided
            // images.
            if (Track >= MaxTrack)
            {
                return -1;
            }
            int TrackEntryStep;
            // 1D/1DD images step through the table 8 bytes per track, so Track N reads 4-byte
            // entry 2N; other types read entry N.
            switch (D88Type)
            {
                case (int)DiskType.Disk1D:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                    case (int)DiskType.Disk1DD:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                default:
                    {
                        TrackEntryStep = 4;
                        break;
                    }
            }
            // Table entries are relative to the start of this disk, so the disk offset is added
            // before the array is indexed.
            uint TrackAddr = BitConverter.ToUInt32(SrcDsk, ofs + 0x20 + (Track * TrackEntryStep));
            if (TrackAddr == 0)
            {
                return -1;
            }
            if ( (ofs + TrackAddr+5) >= SrcDsk.Length)
            {
                return -1;
            }
            // Reads the little-endian sector count stored in bytes 4 and 5 of the first sector
            // header of the track.
            int SectorCount = SrcDsk[ofs + TrackAddr + 4] + (SrcDsk[ofs + TrackAddr + 5] << 8);
            if (SectorCount < 1)
            {
                return -1;
            }

            return SectorCount;
        }
        // return Sector address(Array offset)
        public static int D88GetSector(ref byte[] SrcDsk, int Disk, int Track, int Sector,int D88Type,int NSize)
        {
            if (Disk < 1)
            {
                return -1;
            }
            if (Track < 0 || Sector < 1 || Track > 163)
            {
                return -1;
            }


            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int ofs = D88GetDiskOffset(ref SrcDsk, Disk);
            int DiskSize = D88GetDiskSize(ref SrcDsk, Disk);

            if (ofs < 0 || DiskSize < 0)
            {
                return -1;
            }
            int MaxTrack = D88GetTrackCount(ref SrcDsk, Disk, D88Type);
            if (Track >= MaxTrack)
            {
                return -1;
            }
            int TrackEntryStep;
            switch (D88Type)
            {
                case (int)DiskType.Disk1D:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                case (int)DiskType.Disk1DD:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                default:
                    {
                        TrackEntryStep = 4;
                        break;
                    }
            }
            // The table entry is resolved again here; the sector count below comes from the same
            // first header.
            uint TrackAddr = BitConverter.ToUInt32(SrcDsk, ofs + 0x20 + (Track * TrackEntryStep));
            int SectorCount = D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type);
            // Sector IDs above the track's sector count are rejected before any search.
            if (SectorCount <= 0 || SectorCount < Sector)
            {
                return -1;
            }
            int pickofs = ofs + (int)TrackAddr;
            // Sectors are matched by the ID in header byte 2, not by their position, so IDs stored
            // out of order are still found. Header byte 3 must equal NSize, and an NSize of -1
            // accepts any size code.
            for (int i = 0; i < SectorCount; i++)
            {
                if ((pickofs + 15) >= SrcDsk.Length)
                {
                    return -1;
                }
                // Each record is a 16-byte header plus the data length from bytes 14-15, so a
                // 256-byte sector advances pickofs by 272.
                int SectorSize = (SrcDsk[pickofs + 14] + (SrcDsk[pickofs + 15] << 8))+16;
                if (SrcDsk[pickofs + 2] == Sector)
                {
                    if (SrcDsk[pickofs + 3] == NSize || NSize == -1)
                    {
                        // The whole matching record must end inside this disk.
                        if ((pickofs + SectorSize) > (ofs + DiskSize))
                        {
                            return -1;
                        }
                        // The returned offset points at the header; the sector data begins 16
                        // bytes later.
                        return pickofs;
                    }
                }
                pickofs += SectorSize;
                if (pickofs >= SrcDsk.Length)
                {
                    return -1;
                }
                if (pickofs >= (ofs + DiskSize))
                {
                    return -1;
                }

            }
            return -1;
        }
        //Byteサイズ取得
        public static int D88GetSectorSize(ref byte[] SrcDsk, int Disk, int Track, int Sector, int D88Type, int NSize)
        {
            if (Disk < 1)
            {
                return -1;
            }
            if (Track < 0 || Sector < 1 || Track > 163)
            {
                return -1;
            }

            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return -1;
            }
            int SectorSize = 0;
            // Finds the record first, then returns its data length from header bytes 14-15, which
            // excludes the 16-byte header.
            int pickofs = D88GetSector(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
            if (pickofs == -1)
            {
                return -1;
            }
            if ((pickofs + 15) >= SrcDsk.Length)
            {
                return -1;
            }
            SectorSize = SrcDsk[pickofs + 14] + (SrcDsk[pickofs + 15] << 8);
            if ((pickofs + SectorSize) >= SrcDsk.Length)
            {
                return -1;
            }
            // The disk offset and size are recomputed here, which walks the image again from the
            // start.
            if ((pickofs + SectorSize) >= (D88GetDiskOffset(ref SrcDsk, Disk) + D88GetDiskSize(ref SrcDsk, Disk)))
            {
                return -1;
            }

            return SectorSize;
        }
        //指定トラック/セクタからzeroファイルを書き込む
        public static bool D88WriteAllByte(ref byte[] SrcDsk, ref byte[] infile, int Disk, int Track, int Sector, int D88Type, int NSize)
        {
            if (Disk < 1)
            {
                return false;
            }
            if (Track < 0 || Sector < 1 || Track > 163)
            {
                return false;
            }

            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return false;
            }
            if (D88GetTrackCount(ref SrcDsk, Disk, D88Type) <= Track)
            {
                return false;
            }
            if (D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type) < Sector)
            {
                return false;
            }
            if (infile.Length == 0)
            {
                return false;
            }
            // The start position is recorded before any data is copied.
            TrackStart = Track;
            SectorStart = Sector;
            int MaxTrack = D88GetTrackCount(ref SrcDsk, Disk, D88Type);
            if (MaxTrack < 0)
            {
                return false;
            }
            SectorTotal = 0;
            int Pick = 0;
            while (Pick < infile.Length)

            {
                // Each pass looks up the current sector again by its ID and copies up to that
                // sector's data length. It then advances the ID, wrapping to sector 1 of the next
                // track once the ID passes that track's count.
                int DestOfs = D88GetSector(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
                int DestSize = D88GetSectorSize(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
                int SectorNum = D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type);
                if (DestOfs == -1 || DestSize == -1 || SectorNum == -1)
                {
                    return false;
                }

                // The final chunk may be shorter than a sector, and the rest of that sector keeps
                // its old bytes. Example: 600 bytes into 256-byte sectors writes 256, 256, then
                // 88.
                int Count = (DestSize <= (infile.Length - Pick)) ? DestSize : (infile.Length - Pick);
                if (DestSize < Count || Count == 0)
                {
                    return false;
                }
                // The data is placed after the 16-byte sector header.
                Array.Copy(infile, Pick, SrcDsk, DestOfs + 16, Count);
                Pick += Count;
                TrackEnd = Track;
                SectorEnd = Sector;
                // The Next fields mirror the advance of Sector/Track below; they are computed
                // before those variables change.
                NextTrack = Track;
                NextSector = Sector + 1;
                if (NextSector>SectorNum)
                {
                    NextSector = 1;
                    NextTrack++;
                }
                Sector++;
                SectorTotal++;
                if (Sector > SectorNum)
                {
                    Sector = 1;
                    Track++;
                }
                // Reaching the last track with bytes still left fails, but the sectors already
                // written stay changed in SrcDsk.
                if (Track == MaxTrack && (infile.Length - Pick) != 0)
                {
                    Console.WriteLine("{0}byteサイズ不足です.", infile.Length - Pick);
                    return false;
                }



            }
            return true;
        }
        //指定トラック/セクタからzeroファイルを書き込む(バイト指定可能)
        public static bool D88WriteByte(ref byte[] SrcDsk, ref byte[] infile, int Disk, int Track, int Sector, int WriteOfs , int D88Type, int NSize)
        {
            if (Disk < 1)
            {
                return false;
            }
            if (Track < 0 || Sector < 1 || Track > 163)
            {
                return false;
            }

            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return false;
            }
            if (D88GetTrackCount(ref SrcDsk, Disk, D88Type) <= Track)
            {
                return false;
            }
            if (D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type) < Sector)
            {
                return false;
            }
            if (infile.Length == 0)
            {
                return false;
            }
            TrackStart = Track;
            SectorStart = Sector;
            int MaxTrack = D88GetTrackCount(ref SrcDsk, Disk, D88Type);
            if (MaxTrack < 0)
            {
                return false;
            }
            SectorTotal = 0;
            int Pick = 0;
            int Remain = infile.Length;
            // The first sector is written starting WriteOfs bytes into its data, so WriteOfs must
            // be smaller than that sector's data length.
            int DestOfs = D88GetSector(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
            int DestSize = D88GetSectorSize(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
            int SectorNum = D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type);
            if (DestOfs == -1 || DestSize == -1 || SectorNum == -1 || DestSize <= WriteOfs)
            {
                return false;
            }
            // If the remaining bytes fit in the first sector, one partial copy finishes the write.
            // Example: a 256-byte sector with WriteOfs 200 has 56 bytes free, so a 40-byte input
            // lands at data offsets 200..239.
            if (DestSize - WriteOfs >= Remain)
            {
                Array.Copy(infile, 0, SrcDsk, DestOfs + 16 + WriteOfs, Remain);
                SectorTotal = 1;
                TrackEnd = Track;
                SectorEnd = Sector;
                NextTrack = Track;
                NextSector = Sector + 1;
                if (NextSector > SectorNum)
                {
                    NextSector = 1;
                    NextTrack++;
                }
                return true;

            }
            // Otherwise the first sector is filled to its end, and writing continues from the
            // start of the next sector's data in the same way as D88WriteAllByte.
            Array.Copy(infile, 0, SrcDsk, DestOfs + 16 + WriteOfs, DestSize - WriteOfs);
            Pick += DestSize - WriteOfs;
            Sector++;
            SectorTotal++;
            if (Sector > SectorNum)
            {
                Sector = 1;
                Track++;
            }
            // Running past the last track after the first sector fails before the loop begins.
            if (Track >= MaxTrack)
            {
                return false;
            }
            while (Track < MaxTrack)
            {

                DestOfs = D88GetSector(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
                DestSize = D88GetSectorSize(ref SrcDsk, Disk, Track, Sector, D88Type, NSize);
                SectorNum = D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type);
                if (DestOfs == -1 || DestSize == -1 || SectorNum == -1)
                {
                    return false;
                }

                int Count = (DestSize <= (infile.Length - Pick)) ? DestSize : (infile.Length - Pick);
                if (DestSize < Count || Count == 0)
                {
                    return false;
                }
                Array.Copy(infile, Pick, SrcDsk, DestOfs + 16, Count);
                Pick += Count;
                TrackEnd = Track;
                SectorEnd = Sector;
                NextTrack = Track;
                NextSector = Sector + 1;
                if (NextSector > SectorNum)
                {
                    NextSector = 1;
                    NextTrack++;
                }
                Sector++;
                SectorTotal++;
                if (Sector > SectorNum)
                {
                    Sector = 1;
                    Track++;
                }
                if (Track == MaxTrack && (infile.Length - Pick) != 0)
                {
                    Console.WriteLine("{0}byteサイズ不足です.", infile.Length - Pick);
                    return false;
                }

                // Stops as soon as all input has been copied, so the Next fields point just past
                // the last sector written.
                if (Pick >= infile.Length)
                {
                    break;
                }


            }
            return true;
        }


        //指定トラック/セクタから指定バイト読み込む
        static public byte[] D88ReadSectorContents(byte[] SrcDsk, int Drv, int Trk, int Sec , int DType, int NSize, int ByteLength)
        {
            List<byte> RetArray = new List<byte>();
            int TrkNum = 0;
            int DestSecOfs = 0;
            int DestSecSize = 0;
            TrkNum = D88GetTrackCount(ref SrcDsk, Drv, DType);
            // Collects ByteLength bytes of sector data from consecutive sector IDs. When an ID is
            // not found, reading moves to sector 1 of the next track. It stops after the last
            // track or when a size lookup fails, so the result can be shorter than requested, and
            // a ByteLength of 0 or less gives an empty array.
            while (ByteLength > 0)
            {
                DestSecOfs = D88GetSector(ref SrcDsk, Drv, Trk, Sec, DType, NSize);
                if (DestSecOfs == -1)
                {
                    Trk++;
                    Sec = 1;
                    if (Trk < TrkNum)
                    {
                        continue;
                    }
                    break;
                }
                DestSecSize = D88GetSectorSize(ref SrcDsk, Drv, Trk, Sec, DType, NSize);
                if (DestSecSize == -1)
                {
                    break;
                }
                for (int j = 0; j < DestSecSize; j++)
                {
                    // The +16 skips the sector header so that only data bytes are collected.
                    RetArray.Add(SrcDsk[16 + DestSecOfs + j]);
                    ByteLength--;
                    if (ByteLength == 0)
                    {
                        break;
                    }
                }
                Sec++;

            }
            return RetArray.ToArray();
        }
        //セクタ作成
        static public byte[] MakeSector(int Trk, int Sec,int EOT, int NSize)
        {
            byte[] MadeSector;
            // NSize 0..5 maps to 128 << NSize bytes; any other value keeps 256.
            int SectorSize = 256;
            if (NSize == 0)
            {
                SectorSize = 128;
            }
            if (NSize == 1)
            {
                SectorSize = 256;
            }
            if (NSize == 2)
            {
                SectorSize = 512;
            }
            if (NSize == 3)
            {
                SectorSize = 1024;
            }
            if (NSize == 4)
            {
                SectorSize = 2048;
            }
            if (NSize == 5)
            {
                SectorSize = 4096;
            }
            // The data area is left zero-filled.
            MadeSector = new byte[SectorSize + 16];
            // Trk is a combined index: the cylinder is Trk>>1 and the head is Trk&1. For example,
            // Trk 5 gives cylinder 2, head 1.
            MadeSector[0] = (byte)(Trk >> 1);
            MadeSector[1] = (byte)(Trk & 1);
            MadeSector[2] = (byte)Sec;
            MadeSector[3] = (byte)NSize;
            // EOT is stored as the header's sector count, which D88GetSectorCount reads back from
            // bytes 4-5.
            MadeSector[4] = (byte)EOT;
            if (NSize == 0)
            {
                // Byte 6 is set to 0x40 only for 128-byte sectors.
                MadeSector[6] = 0x40;
            }
            MadeSector[14] = (byte)(SectorSize & 0xFF);
            MadeSector[15] = (byte)(SectorSize >> 8);
            return MadeSector;
        }
        //トラック作成
        static public byte[] MakeTrack(int Trk, int StartSec, int Length, int EOT, int NSize)
        {
            List<byte> MadeTrack = new List<byte>();
            // Sector IDs run from StartSec to StartSec+Length-1, all with the same EOT and size.
            // Example: StartSec 1, Length 16, NSize 1 gives 16 * 272 = 4352 bytes.
            for (int i = 0; i < Length; i++)
            {
                MadeTrack.AddRange(MakeSector(Trk, StartSec + i, EOT, NSize));
            }
            return MadeTrack.ToArray();
        }
        //D88拡張関数群
        //トラック拡張
        public static bool ExpandTrack(ref byte[] SrcDsk, int Disk, int Track, int SectorCount, int D88Type, int newNSize)
        {
            if (Disk < 1)
            {
                return false;
            }
            if (Track < 0 || SectorCount < 1 || Track > 163)
            {
                return false;
            }

            if (D88GetDiskCount(ref SrcDsk) < Disk)
            {
                return false;
            }
            int TrackEntryStep;
            switch (D88Type)
            {
                case (int)DiskType.Disk1D:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                case (int)DiskType.Disk1DD:
                    {
                        TrackEntryStep = 8;
                        break;
                    }
                default:
                    {
                        TrackEntryStep = 4;
                        break;
                    }
            }
            int MaxTrack = D88GetTrackCount(ref SrcDsk, Disk, D88Type);
            if (MaxTrack <= Track)
            {
                return false;
            }
            // The track must already exist with a readable first header, because the new sectors
            // are placed at its current table offset.
            if (D88GetSectorCount(ref SrcDsk, Disk, Track, D88Type) < 1)
            {
                return false;
            }
            int DiskOfs = D88GetDiskOffset(ref SrcDsk, Disk);
            uint ThisTrackOfs = BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x20 + ((Track * TrackEntryStep)));
            int NextTrk = Track + 1;
            // Finds the next used table entry in order to measure the current track's length. Zero
            // entries in between are skipped, and the last track is taken to run to the disk size.
            while (NextTrk < MaxTrack && BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x20 + (NextTrk * TrackEntryStep)) == 0)
            {
                NextTrk++;
            }
            // Example: this track at 0x2B0 and the next at 0x15B0 gives 0x1300 = 4864 bytes.
            int CurrentTrackLen= (int)((NextTrk >= MaxTrack ? (uint)D88GetDiskSize(ref SrcDsk, Disk) : BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x20 + (NextTrk * TrackEntryStep))) - ThisTrackOfs);
            // A list copy is edited so that removal and insertion shift the following bytes.
            // SrcDsk is then replaced, which is why it is passed by ref.
            List<byte> NewDisk = new List<byte>(SrcDsk);
            int SectorSize = 256;
            if (newNSize == 0)
            {
                SectorSize = 128;
            }
            if (newNSize == 1)
            {
                SectorSize = 256;
            }
            if (newNSize == 2)
            {
                SectorSize = 512;
            }
            if (newNSize == 3)
            {
                SectorSize = 1024;
            }
            if (newNSize == 4)
            {
                SectorSize = 2048;
            }
            if (newNSize == 5)
            {
                SectorSize = 4096;
            }

            NewDisk.RemoveRange(DiskOfs + (int)ThisTrackOfs, CurrentTrackLen);
            // Each new sector is inserted at the same position, so counting IDs down from
            // SectorCount leaves them in ascending order 1..SectorCount.
            for (int i = SectorCount; i > 0; i--)
            {
                byte[] NewSector = new byte[16 + SectorSize];
                for (int j = 0; j < SectorSize; j++)
                {
                    // New sector data is filled with 0xFF.
                    NewSector[16 + j] = 0xFF;
                }
                // With the 8-byte step, Track is stored as the cylinder on head 0; otherwise Track
                // is split into cylinder Track>>1 and head Track&1.
                NewSector[0] = (byte)((TrackEntryStep == 8) ? Track : (Track >> 1));
                NewSector[1] = (byte)((TrackEntryStep == 8) ? 0 : (Track & 1));
                NewSector[2] = (byte)i;
                NewSector[3] = (byte)newNSize;
                NewSector[4] = (byte)SectorCount;
                NewSector[5] = 0;
                NewSector[6] = (byte)((newNSize == 0) ? 0x40 : 0x00);
                NewSector[14] = (byte)(SectorSize & 0xFF);
                NewSector[15] = (byte)(SectorSize >> 8);
                NewDisk.InsertRange(DiskOfs + (int)ThisTrackOfs, NewSector);



            }
            SrcDsk = NewDisk.ToArray();
            // Each later used entry shifts by the new length minus the old one. Example: an old
            // 4864-byte track replaced by 16 sectors of 512 bytes (16 * 528 = 8448) adds 3584 to
            // each.
            for (int i = Track + 1; i < MaxTrack; i++)
            {
                if (BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x20 + (i * TrackEntryStep)) != 0)
                {
                    Array.Copy(BitConverter.GetBytes(BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x20 + (i * TrackEntryStep)) - (uint)CurrentTrackLen + (uint)((SectorSize + 16) * SectorCount)), 0, SrcDsk, DiskOfs + 0x20 + (i * TrackEntryStep), 4);
                }
            }
            // The disk size field at 0x1C gets the same change, so D88GetDiskCount and
            // D88GetDiskOffset still reach any later disks.
            Array.Copy(BitConverter.GetBytes(BitConverter.ToUInt32(SrcDsk, DiskOfs + 0x1C) - (uint)CurrentTrackLen + (uint)((SectorSize + 16) * SectorCount)), 0, SrcDsk, DiskOfs + 0x1C, 4);

            return true;
        }


    }
}
