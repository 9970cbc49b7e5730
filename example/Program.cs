// D88CSの使用例: イメージの構成を表示する / ディスク1にファイルを書き込む
using System;
using System.IO;
using D88CS;

// One argument prints the image layout; four arguments write FILE to disk 1 starting at TRACK and
// SECTOR; any other count prints usage and exits with code 2.
if (args.Length != 1 && args.Length != 4)
{
    Console.Error.WriteLine("usage: D88Example IMAGE.d88 [FILE TRACK SECTOR]");
    return 2;
}
byte[] Image = File.ReadAllBytes(args[0]);
int DiskCount = D88.D88GetDiskCount(ref Image);
D88.DiskType MediaType = D88.D88GetMediaType(ref Image);
// The media type's integer value is the type argument passed to the track, sector and write calls
// below.
int D88Type = (int)MediaType;
if (args.Length == 1)
{
    Console.WriteLine($"disks: {DiskCount}, media: {MediaType}");
    for (int Disk = 1; Disk <= DiskCount; Disk++)
    {
        Console.WriteLine($"disk {Disk}: size {D88.D88GetDiskSize(ref Image, Disk)}, sides {D88.D88GetSideCount(ref Image, Disk)}, tracks {D88.D88GetTrackCount(ref Image, Disk, D88Type)}, sectors on track 0: {D88.D88GetSectorCount(ref Image, Disk, 0, D88Type)}");
    }
    return 0;
}
byte[] Data = File.ReadAllBytes(args[1]);
// The image file is rewritten only when the write returns true, so a refused write leaves it
// untouched.
if (!D88.D88WriteAllByte(ref Image, ref Data, 1, int.Parse(args[2]), int.Parse(args[3]), D88Type, -1))
{
    Console.Error.WriteLine("write refused; image not saved");
    return 1;
}
File.WriteAllBytes(args[0], Image);
// These are static fields that the write call sets: first and last sector written, the next sector
// after the data, and the number of sectors used.
Console.WriteLine($"began: track {D88.TrackStart} sector {D88.SectorStart}; ended: track {D88.TrackEnd} sector {D88.SectorEnd}; next: track {D88.NextTrack} sector {D88.NextSector}; sectors used: {D88.SectorTotal}");
return 0;
