/*
 * Tests build D88 images in memory with MakeDisk, which puts D88.MakeTrack output after a
 * 0x2B0-byte header holding the media byte, absolute track offsets and the disk size. Images with
 * several disks are plain concatenations. Each test queries the layout or writes, reads or
 * reformats through D88, then checks bytes at offsets taken from D88GetSector or the static result
 * fields the writers set. Writers change the array through ref, so later assertions see the
 * changed image.
 */
namespace D88CS.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;

    public class D88Tests
    {
        // 0x2B0バイトのヘッダとD88.MakeTrackのトラックでディスクを作る(Step 2: 1つおきのスロット)
        static byte[] MakeDisk(int Tracks, int Sectors, int NSize, byte Media = 0, int Step = 1)
        {
            byte[] Header = new byte[0x2B0];
            Header[0x1B] = Media;
            List<byte> Body = new List<byte>();
            for (int i = 0; i < Tracks; i++)
            {
                // Each offset is absolute from the image start; with Step 2 only every other slot
                // is filled and the rest stay 0.
                BitConverter.GetBytes(0x2B0 + Body.Count).CopyTo(Header, 0x20 + 4 * i * Step);
                Body.AddRange(D88.MakeTrack(i * Step, 1, Sectors, Sectors, NSize));
            }
            // The total disk size at 0x1C is what lets disk counting step over concatenated disks.
            BitConverter.GetBytes(0x2B0 + Body.Count).CopyTo(Header, 0x1C);
            return Header.Concat(Body).ToArray();
        }

        static byte[] Data(int Length)
        {
            // Bytes run 1 to 255 and then wrap to 0, so a 300-byte buffer has a single zero, at
            // index 255, and zero fill is easy to tell apart.
            return Enumerable.Range(1, Length).Select(i => (byte)i).ToArray();
        }

        [Fact]
        public void DiskCountCountsDisksAndRefusesBadImages()
        {
            byte[] One = MakeDisk(2, 2, 0);
            byte[] Two = One.Concat(MakeDisk(3, 1, 1)).ToArray();
            // 688 is 0x2B0, a header with nothing after it, which counts as a bad image.
            byte[] Short = new byte[688];
            // One byte short of the declared size also gives -1.
            byte[] Cut = One.Take(One.Length - 1).ToArray();
            Assert.Equal(1, D88.D88GetDiskCount(ref One));
            Assert.Equal(2, D88.D88GetDiskCount(ref Two));
            Assert.Equal(-1, D88.D88GetDiskCount(ref Short));
            Assert.Equal(-1, D88.D88GetDiskCount(ref Cut));
        }

        /// <summary>
        /// Media byte at 0x1B: 0x00, 0x10 and 0x20 map to the three known types; 0x30 maps to
        /// Unknown.
        /// </summary>
        [Theory]
        [InlineData(0x00, D88.DiskType.Disk2D)]
        [InlineData(0x10, D88.DiskType.Disk2DD)]
        [InlineData(0x20, D88.DiskType.Disk2HD)]
        [InlineData(0x30, D88.DiskType.Unknown)]
        public void MediaTypeFollowsMediaByte(byte Media, D88.DiskType Expected)
        {
            byte[] Img = MakeDisk(1, 1, 0, Media);
            Assert.Equal(Expected, D88.D88GetMediaType(ref Img));
        }

        [Fact]
        public void LayoutGivesOffsetSizeSidesTracksAndSectors()
        {
            byte[] First = MakeDisk(4, 3, 1);
            byte[] Img = First.Concat(MakeDisk(6, 2, 0)).ToArray();
            // Disk 2 starts right after disk 1, and its size is the rest of the image.
            Assert.Equal(First.Length, D88.D88GetDiskOffset(ref Img, 2));
            Assert.Equal(Img.Length - First.Length, D88.D88GetDiskSize(ref Img, 2));
            // Step 1 fills consecutive slots, giving 2 sides; the Step 2 image below leaves odd
            // slots empty and reports 1 side.
            Assert.Equal(2, D88.D88GetSideCount(ref Img, 1));
            Assert.Equal(4, D88.D88GetTrackCount(ref Img, 1, 0));
            Assert.Equal(2, D88.D88GetSectorCount(ref Img, 2, 5, 0));
            // Disk 2 has tracks 0 to 5, so track 6 is out of range; disk 0 is refused because
            // disks are numbered from 1.
            Assert.Equal(-1, D88.D88GetSectorCount(ref Img, 2, 6, 0));
            Assert.Equal(-1, D88.D88GetTrackCount(ref Img, 0, 0));

            byte[] Single = MakeDisk(3, 5, 1, 0, 2);
            Assert.Equal(1, D88.D88GetSideCount(ref Single, 1));
            Assert.Equal(3, D88.D88GetTrackCount(ref Single, 1, 0x60));
            Assert.Equal(5, D88.D88GetSectorCount(ref Single, 1, 2, 0x60));
            Assert.Equal(-1, D88.D88GetSectorCount(ref Single, 1, 3, 0x66));
        }

        [Fact]
        public void SectorGivesHeaderOffsetAndDataSize()
        {
            byte[] Img = MakeDisk(2, 4, 1);
            // Each record is 16 header bytes plus 256 data bytes. Track 1 sector 4 is the eighth
            // record, so it sits at 0x2B0 + 7 * 272 = 2592. A last argument of 1 or -1 finds it,
            // but 2 does not.
            int LastSector = 0x2B0 + 7 * (16 + 256);
            Assert.Equal(LastSector, D88.D88GetSector(ref Img, 1, 1, 4, 0, 1));
            Assert.Equal(LastSector, D88.D88GetSector(ref Img, 1, 1, 4, 0, -1));
            Assert.Equal(256, D88.D88GetSectorSize(ref Img, 1, 1, 4, 0, 1));
            Assert.Equal(-1, D88.D88GetSector(ref Img, 1, 1, 5, 0, 1));
            Assert.Equal(-1, D88.D88GetSector(ref Img, 1, 1, 4, 0, 2));
            Assert.Equal(-1, D88.D88GetSectorSize(ref Img, 1, 1, 4, 0, 2));
        }

        [Fact]
        public void WriteAllByteFillsSectorsAcrossTracksAndReportsWhere()
        {
            byte[] Img = MakeDisk(3, 2, 0);
            byte[] File = Data(300);
            // 300 bytes in 128-byte sectors from track 0 sector 2 need 3 sectors (128 + 128 + 44):
            // (0,2), (1,1) and (1,2). The next free sector is track 2 sector 1, and the last 84
            // bytes are zero.
            Assert.True(D88.D88WriteAllByte(ref Img, ref File, 1, 0, 2, 0, 0));
            byte[] Written = new[] { (0, 2), (1, 1), (1, 2) }
                .SelectMany(p => Img.Skip(D88.D88GetSector(ref Img, 1, p.Item1, p.Item2, 0, 0) + 16).Take(128)).ToArray();
            Assert.Equal(File, Written.Take(300));
            Assert.All(Written.Skip(300), b => Assert.Equal(0, b));
            Assert.Equal((0, 2, 1, 2, 2, 1, 3), (D88.TrackStart, D88.SectorStart, D88.TrackEnd, D88.SectorEnd, D88.NextTrack, D88.NextSector, D88.SectorTotal));

            byte[] Empty = new byte[0];
            // Empty data is refused. From track 0 sector 1 the 6 sectors hold 768 bytes, fewer
            // than 800.
            Assert.False(D88.D88WriteAllByte(ref Img, ref Empty, 1, 0, 1, 0, 0));
            byte[] TooBig = Data(800);
            Assert.False(D88.D88WriteAllByte(ref Img, ref TooBig, 1, 0, 1, 0, 0));
        }

        [Fact]
        public void WriteByteStartsAtOffsetInsideSector()
        {
            byte[] Img = MakeDisk(2, 2, 0);
            byte[] File = Data(10);
            int First = D88.D88GetSector(ref Img, 1, 0, 1, 0, 0) + 16;
            // At offset 120 only 8 bytes fit in the first 128-byte sector, so 2 spill into sector
            // 2; byte 119 stays 0.
            Assert.True(D88.D88WriteByte(ref Img, ref File, 1, 0, 1, 120, 0, 0));
            Assert.Equal(0, Img[First + 119]);
            Assert.Equal(File, Img.Skip(First + 120).Take(8).Concat(Img.Skip(D88.D88GetSector(ref Img, 1, 0, 2, 0, 0) + 16).Take(2)));
            Assert.Equal((0, 2, 2), (D88.TrackEnd, D88.SectorEnd, D88.SectorTotal));

            // Offset 128 equals the sector size and is refused. From offset 120, 4 sectors hold
            // 512 - 120 = 392 bytes, fewer than 600.
            Assert.False(D88.D88WriteByte(ref Img, ref File, 1, 0, 1, 128, 0, 0));
            byte[] TooBig = Data(600);
            Assert.False(D88.D88WriteByte(ref Img, ref TooBig, 1, 0, 1, 120, 0, 0));
        }

        [Fact]
        public void ReadSectorContentsReadsAcrossTracks()
        {
            byte[] Img = MakeDisk(3, 2, 0);
            byte[] File = Data(300);
            D88.D88WriteAllByte(ref Img, ref File, 1, 0, 2, 0, 0);
            // Reading 300 bytes from the same start returns the written data across the track
            // change.
            Assert.Equal(File, D88.D88ReadSectorContents(Img, 1, 0, 2, 0, 0, 300));
        }

        [Fact]
        public void MakeSectorAndTrackBuildHeaders()
        {
            // Track 5 becomes header bytes 2 and 1, followed by sector 3, size code 0 and a 2-byte
            // count of 16. Size code 0 gives 128 data bytes, stored at bytes 14 and 15.
            byte[] Sector = D88.MakeSector(5, 3, 16, 0);
            Assert.Equal(new byte[] { 2, 1, 3, 0, 16, 0, 0x40 }, Sector.Take(7));
            Assert.Equal((16 + 128, 128), (Sector.Length, Sector[14] + (Sector[15] << 8)));

            // Size code 2 gives 512-byte sectors, so each record is 528 bytes; the last record
            // holds sector 4 with code 2.
            byte[] Track = D88.MakeTrack(0, 1, 4, 4, 2);
            Assert.Equal(4 * (16 + 512), Track.Length);
            Assert.Equal((4, 2, 0), (Track[3 * 528 + 2], Track[3 * 528 + 3], Track[6]));
        }

        [Fact]
        public void ExpandTrackReformatsTrackAndKeepsLaterTracks()
        {
            byte[] Img = MakeDisk(4, 4, 1);
            // Track 1 is reformatted to 2 sectors of 512 bytes filled with 0xFF. Track 3 still
            // holds its old headers (1,1,4), and the disk count stays 1, so the later offsets and
            // the size were shifted.
            Assert.True(D88.ExpandTrack(ref Img, 1, 1, 2, 0, 2));
            Assert.Equal(2, D88.D88GetSectorCount(ref Img, 1, 1, 0));
            int Sector = D88.D88GetSector(ref Img, 1, 1, 2, 0, 2);
            Assert.Equal(512, D88.D88GetSectorSize(ref Img, 1, 1, 2, 0, 2));
            Assert.All(Img.Skip(Sector + 16).Take(512), b => Assert.Equal(0xFF, b));
            int Last = D88.D88GetSector(ref Img, 1, 3, 4, 0, 1);
            Assert.Equal((1, 1, 4), (Img[Last], Img[Last + 1], Img[Last + 2]));
            Assert.Equal(1, D88.D88GetDiskCount(ref Img));

            // スロット2が未フォーマット(0)
            Img = MakeDisk(3, 4, 1);
            // Slot 3 now points at the old track 2 data (header 1,0), and slot 2 is cleared,
            // leaving track 2 unformatted; it must stay -1 after the reformat.
            Array.Copy(Img, 0x28, Img, 0x2C, 4);
            Array.Clear(Img, 0x28, 4);
            Assert.True(D88.ExpandTrack(ref Img, 1, 1, 2, 0, 2));
            Assert.Equal((2, -1), (D88.D88GetSectorCount(ref Img, 1, 1, 0), D88.D88GetSectorCount(ref Img, 1, 2, 0)));
            Last = D88.D88GetSector(ref Img, 1, 3, 4, 0, 1);
            Assert.Equal((1, 0, 4), (Img[Last], Img[Last + 1], Img[Last + 2]));
            Assert.Equal(1, D88.D88GetDiskCount(ref Img));
        }

        [Fact]
        public void ExpandTrackChangesOnlyTheDiskItIsGiven()
        {
            byte[] Second = MakeDisk(5, 8, 2);
            byte[] Img = MakeDisk(5, 16, 1).Concat(Second).ToArray();
            // Reformatting disk 2 track 3 leaves disk 1 track 3 with its 16 sectors, and disk 2
            // track 4 still has sector 8 with size code 2.
            Assert.True(D88.ExpandTrack(ref Img, 2, 3, 5, 0, 3));
            Assert.Equal(16, D88.D88GetSectorCount(ref Img, 1, 3, 0));
            Assert.Equal(5, D88.D88GetSectorCount(ref Img, 2, 3, 0));
            Assert.NotEqual(-1, D88.D88GetSector(ref Img, 2, 4, 8, 0, 2));
            Assert.Equal(2, D88.D88GetDiskCount(ref Img));

            Img = MakeDisk(5, 16, 1).Concat(Second).ToArray();
            // After disk 1 changes size, disk 2's bytes must follow unchanged at its new offset.
            Assert.True(D88.ExpandTrack(ref Img, 1, 4, 2, 0, 0));
            Assert.Equal(2, D88.D88GetDiskCount(ref Img));
            Assert.Equal(Second, Img.Skip(D88.D88GetDiskOffset(ref Img, 2)));
        }
    }
}
