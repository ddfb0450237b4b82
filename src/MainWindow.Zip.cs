/*
 * Writes every file and subdirectory under a source directory into a new ZIP64 archive, storing
 * contents uncompressed, by emitting each record of the ZIP format byte by byte into a FileStream.
 * ZipDirectory makes two passes over one list of entries. The first pass writes each local header
 * and its data, recording where each header began. The second pass writes matching
 * central-directory headers that point back to those offsets. It then appends the ZIP64 end
 * record, its locator and a classic end record whose fields are all ZIP64 markers, and logs any
 * failure that reaches the outer handler instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using ResourceStore;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Preconditions: sourceDirectory must be given without a trailing separator, since entry
        /// names are cut from full paths by its length plus one, and an existing file at
        /// zipFilePath is replaced by File.Create. Failures are reported through WriteLog and
        /// showExtraMessage rather than thrown to the caller.
        /// </summary>
        private void ZipDirectory(string sourceDirectory, string zipFilePath)
        {
            try
            {
                // Create the ZIP file.
                List<long> localHeaderOffsets = new List<long>();

                // Recursive listing of files and directories. The array is enumerated twice, and
                // both passes see the same order, so localHeaderOffsets[i] belongs to entry i.
                string[] entries = Directory.GetFileSystemEntries(sourceDirectory, @"*", SearchOption.AllDirectories);
                FileStream zipStream = File.Create(zipFilePath);
                // Fixed start of every local header: signature, version needed 45 (0x2D),
                // general-purpose flags 0x0800 so names are read as UTF-8, and compression method
                // 0, meaning data is stored unchanged.
                byte[] localHeaderStart = { 0x50, 0x4b, 0x03, 0x04, 0x2d, 0x00, 0x00, 0x08, 0x00, 0x00 };

                int entryCount = 0;

                foreach (var entryPath in entries)
                {
                    try
                    {
                        FileInfo entryInfo = new FileInfo(entryPath);

                        string entryName = string.Empty;

                        // Example: sourceDirectory "C:\data" and entryPath "C:\data\sub\a.txt"
                        // give "sub\a.txt", which the next line turns into "sub/a.txt".
                        entryName = entryPath.Remove(0, sourceDirectory.Length + 1);

                        entryName = entryName.Replace(@"\", "/");

                        // The trailing slash is how ZIP readers tell a directory entry from an
                        // empty file; "sub" becomes "sub/".
                        if ((entryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                            entryName += "/";

                        entryCount++;
                        // Taken before any header byte is written, so it is the offset the
                        // central-directory record must point to.
                        long headerOffset = zipStream.Position;
                        localHeaderOffsets.Add(headerOffset);

                        zipStream.Write(localHeaderStart, 0, 10);

                        try
                        {
                            // Same fixed DOS time and date bytes for every entry in both headers;
                            // file timestamps are not read.
                            byte[] dosTimeDate = { 35, 62, 167, 76 };
                            zipStream.Write(dosTimeDate, 0, 4);
                        }
                        catch (Exception ex)
                        {
                            // A failure here is shown in a message box, and the entry goes on with
                            // the remaining fields.
                            MessageBox.Show(ex.Message);
                        }


                        int fileSize =  0;
                        try
                        {
                            if (!((entryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory))
                            {
                                byte[] fileBytes = System.IO.File.ReadAllBytes(entryPath);

                                // ZIP integers are little-endian, so the lines below write the low
                                // byte first: a CRC of 0x12345678 becomes bytes 78 56 34 12.
                                UInt32 crc = Crc32.Compute(fileBytes);

                                byte[] crcBytes = new byte[4];

                                crcBytes[3] = (byte)((crc >> 24) & 0xFF);
                                crcBytes[2] = (byte)((crc >> 16) & 0xFF);
                                crcBytes[1] = (byte)((crc >> 8) & 0xFF);
                                crcBytes[0] = (byte)((crc >> 0) & 0xFF);
                                zipStream.Write(crcBytes, 0, 4);



                                fileSize = fileBytes.Length;
                            }
                            else
                            {
                                // Directories carry no data, so their CRC is zero, as is the size
                                // below.
                                byte[] zeroCrc = new byte[] { 0, 0, 0, 0 };

                                zipStream.Write(zeroCrc, 0, 4);
                            }
                        }
                        catch
                        {
                            // Rethrows to the outer handler, which logs the failure and ends the
                            // archive.
                            throw;
                        }

                        // Both 32-bit size fields, compressed then uncompressed, set to
                        // 0xFFFFFFFF, which tells readers to take the real sizes from the ZIP64
                        // extra field that follows the name.
                        byte[] sizePlaceholder = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

                        zipStream.Write(sizePlaceholder, 0, 8);

                        // Counted in UTF-8 bytes, not characters, to match the name bytes written
                        // below: "é.txt" is 5 characters but 6 bytes. Written low byte first.
                        short nameLength = (short)System.Text.Encoding.UTF8.GetByteCount(entryName);
                        byte nameLengthLowByte = (byte)(nameLength & 0xFF);
                        zipStream.WriteByte(nameLengthLowByte);
                        byte nameLengthHighByte = (byte)((nameLength >> 8) & 0xFF);
                        zipStream.WriteByte(nameLengthHighByte);

                        // Extra field length 20 = a 4-byte extra header plus two 8-byte ZIP64
                        // sizes.
                        byte[] extraFieldLength = { 0x14, 0x00 };
                        zipStream.Write(extraFieldLength, 0, 2);

                        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(entryName);
                        zipStream.Write(nameBytes, 0, nameBytes.Length);



                        // Header ID 0x0001 marks the ZIP64 extra field; its data size is 0x0010 =
                        // 16.
                        byte[] zip64ExtraHeader = { 1, 0x00, 0x10, 0x00 };

                        zipStream.Write(zip64ExtraHeader, 0, 4);

                        // Each 8-byte size is the four low bytes of fileSize followed by four
                        // zeros, written once as uncompressed and once as compressed size; they
                        // are equal because data is stored. A 1000-byte file gives E8 03 00 00 00
                        // 00 00 00 twice.
                        byte[] sizeBytes = new byte[4];

                        sizeBytes[3] = (byte)((fileSize >> 24) & 0xFF);
                        sizeBytes[2] = (byte)((fileSize >> 16) & 0xFF);
                        sizeBytes[1] = (byte)((fileSize >> 8) & 0xFF);
                        sizeBytes[0] = (byte)((fileSize >> 0) & 0xFF);
                        zipStream.Write(sizeBytes, 0, 4);

                        byte[] zeroBytes = new byte[4];

                        zipStream.Write(zeroBytes, 0, 4);
                        zipStream.Write(sizeBytes, 0, 4);
                        zipStream.Write(zeroBytes, 0, 4);

                        // File contents follow the header directly. The file is read a second time
                        // here, so its bytes must not change between the CRC above and this write.
                        if (!((entryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory))
                        {



                            byte[] fileBytes = System.IO.File.ReadAllBytes(entryPath);
                            zipStream.Write(fileBytes, 0, fileBytes.Length);
                        }
                    }
                    catch
                    {
                        throw;
                    }
                }


                // The central directory begins where the last entry's data ended; this offset and
                // the size computed later go into the ZIP64 end record.
                long centralDirectoryStart = zipStream.Position;
                // Central header prefix: signature, version made by 45, version needed 10, and the
                // same UTF-8 flag and stored method as the local headers.
                byte[] centralHeaderStart = { 0x50, 0x4b, 0x01, 0x02, 0x2d, 0x00, 0x0A, 0x00, 0x00, 0x08, 0x00, 0x00 };

                int entryIndex = 0;

                entryCount = 0;



                // Rebuilds each name, CRC and size exactly as the first pass did, so each central
                // record matches its local header; entryIndex walks localHeaderOffsets in step.
                foreach (var entryPath in entries)
                {
                    try
                    {
                        FileInfo entryInfo = new FileInfo(entryPath);

                        string entryName = string.Empty;

                        entryName = entryPath.Remove(0, sourceDirectory.Length + 1);

                        entryName = entryName.Replace(@"\", "/");

                        if ((entryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                            entryName += "/";

                        entryCount++;
                        zipStream.Write(centralHeaderStart, 0, 12);

                        try
                        {
                            byte[] dosTimeDate = { 35, 62, 167, 76 };
                            zipStream.Write(dosTimeDate, 0, 4);

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }


                        int fileSize = 0;
                        try
                        {
                            if (!((entryInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory))
                            {
                                byte[] fileBytes = System.IO.File.ReadAllBytes(entryPath);

                                UInt32 crc = Crc32.Compute(fileBytes);

                                byte[] crcBytes = new byte[4];

                                crcBytes[3] = (byte)((crc >> 24) & 0xFF);
                                crcBytes[2] = (byte)((crc >> 16) & 0xFF);
                                crcBytes[1] = (byte)((crc >> 8) & 0xFF);
                                crcBytes[0] = (byte)((crc >> 0) & 0xFF);
                                zipStream.Write(crcBytes, 0, 4);



                                fileSize = fileBytes.Length;
                            }
                            else
                            {
                                byte[] zeroCrc = new byte[] { 0, 0, 0, 0 };

                                zipStream.Write(zeroCrc, 0, 4);
                            }
                        }
                        catch
                        {
                            throw;
                        }

                        byte[] sizePlaceholder = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

                        zipStream.Write(sizePlaceholder, 0, 8);

                        short nameLength = (short)System.Text.Encoding.UTF8.GetByteCount(entryName);
                        byte nameLengthLowByte = (byte)(nameLength & 0xFF);
                        zipStream.WriteByte(nameLengthLowByte);
                        byte nameLengthHighByte = (byte)((nameLength >> 8) & 0xFF);
                        zipStream.WriteByte(nameLengthHighByte);

                        // Extra length 28 = a 4-byte header plus 24 bytes: uncompressed size,
                        // compressed size and local header offset, 8 bytes each.
                        byte[] extraFieldLength = { 0x1C, 0x00 };

                        zipStream.Write(extraFieldLength, 0, 2);

                        // Zero file comment length, disk number start and internal attributes,
                        // plus the low two bytes of the external attributes.
                        byte[] commentDiskAttributes = { 0, 0, 0, 0, 0, 0, 0, 0 };
                        zipStream.Write(commentDiskAttributes, 0, 8);

                        // The first two bytes complete the external attributes, one fixed value
                        // for files and directories alike. The four 0xFF bytes set the 32-bit
                        // local header offset to its ZIP64 marker, so readers take the offset from
                        // the extra field.
                        byte[] externalAttributes = { 0xED, 0x41, 0xFF, 0xFF, 0xFF, 0xFF };
                        zipStream.Write(externalAttributes, 0, 6);

                        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(entryName);
                        zipStream.Write(nameBytes, 0, nameBytes.Length);


                        // ZIP64 extra ID 0x0001 with data size 0x18 = 24.
                        byte[] zip64ExtraHeader = { 1, 0x00, 0x18, 0x00 };

                        zipStream.Write(zip64ExtraHeader, 0, 4);

                        byte[] sizeBytes = new byte[4];

                        sizeBytes[3] = (byte)((fileSize >> 24) & 0xFF);
                        sizeBytes[2] = (byte)((fileSize >> 16) & 0xFF);
                        sizeBytes[1] = (byte)((fileSize >> 8) & 0xFF);
                        sizeBytes[0] = (byte)((fileSize >> 0) & 0xFF);
                        zipStream.Write(sizeBytes, 0, 4);

                        byte[] zeroBytes = new byte[4];

                        zipStream.Write(zeroBytes, 0, 4);
                        zipStream.Write(sizeBytes, 0, 4);
                        zipStream.Write(zeroBytes, 0, 4);

                        // Eight-byte little-endian copy of where this entry's local header
                        // started: offset 0x1234 gives 34 12 00 00 00 00 00 00.
                        byte[] offsetBytes = new byte[8];

                        offsetBytes[7] = (byte)(((localHeaderOffsets[entryIndex]) >> 56) & 0xFF);
                        offsetBytes[6] = (byte)(((localHeaderOffsets[entryIndex]) >> 48) & 0xFF);
                        offsetBytes[5] = (byte)(((localHeaderOffsets[entryIndex]) >> 40) & 0xFF);
                        offsetBytes[4] = (byte)(((localHeaderOffsets[entryIndex]) >> 32) & 0xFF);
                        offsetBytes[3] = (byte)(((localHeaderOffsets[entryIndex]) >> 24) & 0xFF);
                        offsetBytes[2] = (byte)(((localHeaderOffsets[entryIndex]) >> 16) & 0xFF);
                        offsetBytes[1] = (byte)(((localHeaderOffsets[entryIndex]) >> 8) & 0xFF);
                        offsetBytes[0] = (byte)(((localHeaderOffsets[entryIndex]) >> 0) & 0xFF);
                        zipStream.Write(offsetBytes, 0, 8);

                        entryIndex = entryIndex + 1;
                    }
                    catch
                    {
                        throw;
                    }

                }

                // Marks the end of the central directory, used for its size, and the start of the
                // ZIP64 end record, whose offset the locator stores.
                long centralDirectoryEnd = zipStream.Position;

                // ZIP64 end record: signature, record size 44 (0x2C, the bytes after this 8-byte
                // field), version made by 45 and version needed 10.
                byte[] zip64EndRecord = {   0x50, 0x4B,0x06,0x06,0x2C,0x00,0x00,0x00,0x00,0x00,
   0x00,0x00,0x2D,0x00,0x0A,0x00, };
                try
                {
                    zipStream.Write(zip64EndRecord, 0, zip64EndRecord.Length);
                }
                catch
                {

                }
                // Zero for this disk's number and for the disk holding the central directory.
                byte[] zeros = { 0, 0, 0, 0, 0, 0, 0, 0 };

                zipStream.Write(zeros, 0, 8);

                byte[] entryCountBytes = new byte[4];

                // Entry count comes from localHeaderOffsets, one offset per entry written. It is
                // stored as 8 bytes, the four low bytes of Count plus four zeros, once for this
                // disk and once for the total.
                entryCountBytes[3] = (byte)((localHeaderOffsets.Count >> 24) & 0xFF);
                entryCountBytes[2] = (byte)((localHeaderOffsets.Count >> 16) & 0xFF);
                entryCountBytes[1] = (byte)((localHeaderOffsets.Count >> 8) & 0xFF);
                entryCountBytes[0] = (byte)((localHeaderOffsets.Count >> 0) & 0xFF);
                zipStream.Write(entryCountBytes, 0, 4);
                zipStream.Write(zeros, 0, 4);

                zipStream.Write(entryCountBytes, 0, 4);
                zipStream.Write(zeros, 0, 4);

                // Central directory size in bytes: a start of 5000 and an end of 5300 give 300.
                byte[] centralDirectorySizeBytes = new byte[8];

                centralDirectorySizeBytes[7] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 56) & 0xFF);
                centralDirectorySizeBytes[6] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 48) & 0xFF);
                centralDirectorySizeBytes[5] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 40) & 0xFF);
                centralDirectorySizeBytes[4] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 32) & 0xFF);
                centralDirectorySizeBytes[3] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 24) & 0xFF);
                centralDirectorySizeBytes[2] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 16) & 0xFF);
                centralDirectorySizeBytes[1] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 8) & 0xFF);
                centralDirectorySizeBytes[0] = (byte)(((centralDirectoryEnd - centralDirectoryStart) >> 0) & 0xFF);
                zipStream.Write(centralDirectorySizeBytes, 0, 8);

                // Absolute offset of the first central header.
                byte[] offsetValueBytes = new byte[8];

                offsetValueBytes[7] = (byte)((centralDirectoryStart >> 56) & 0xFF);
                offsetValueBytes[6] = (byte)((centralDirectoryStart >> 48) & 0xFF);
                offsetValueBytes[5] = (byte)((centralDirectoryStart >> 40) & 0xFF);
                offsetValueBytes[4] = (byte)((centralDirectoryStart >> 32) & 0xFF);
                offsetValueBytes[3] = (byte)((centralDirectoryStart >> 24) & 0xFF);
                offsetValueBytes[2] = (byte)((centralDirectoryStart >> 16) & 0xFF);
                offsetValueBytes[1] = (byte)((centralDirectoryStart >> 8) & 0xFF);
                offsetValueBytes[0] = (byte)((centralDirectoryStart >> 0) & 0xFF);
                zipStream.Write(offsetValueBytes, 0, 8);

                // ZIP64 end-of-central-directory locator, which readers look for just before the
                // classic end record.
                byte[] zip64LocatorSignature = { 0x50, 0x4b, 0x06, 0x07 };

                try
                {
                    zipStream.Write(zip64LocatorSignature, 0, zip64LocatorSignature.Length);
                }
                catch
                {

                }

                // Zero for the disk holding the ZIP64 end record, then its offset. That offset
                // equals centralDirectoryEnd because the record was written there;
                // offsetValueBytes is reused for it.
                zipStream.Write(zeros, 0, 4);
                offsetValueBytes[7] = (byte)((centralDirectoryEnd >> 56) & 0xFF);
                offsetValueBytes[6] = (byte)((centralDirectoryEnd >> 48) & 0xFF);
                offsetValueBytes[5] = (byte)((centralDirectoryEnd >> 40) & 0xFF);
                offsetValueBytes[4] = (byte)((centralDirectoryEnd >> 32) & 0xFF);
                offsetValueBytes[3] = (byte)((centralDirectoryEnd >> 24) & 0xFF);
                offsetValueBytes[2] = (byte)((centralDirectoryEnd >> 16) & 0xFF);
                offsetValueBytes[1] = (byte)((centralDirectoryEnd >> 8) & 0xFF);
                offsetValueBytes[0] = (byte)((centralDirectoryEnd >> 0) & 0xFF);

                zipStream.Write(offsetValueBytes, 0, 8);
                // Total number of disks, 1, as a 4-byte little-endian value.
                zipStream.WriteByte(0x01);

                zipStream.Write(zeros, 0, 3);

                byte[] endRecordSignature = {
  0x50, 0x4B,0x05,0x06};

                try
                {
                    zipStream.Write(endRecordSignature, 0, endRecordSignature.Length);
                }
                catch
                {

                }



                // Classic end record fields: disk numbers, both entry counts, and central
                // directory size and offset, all at their 0xFFFF or 0xFFFFFFFF maximums so readers
                // switch to the ZIP64 record, then a zero comment length.
                byte[] endRecordFields = { 0xFF,0xFF,0xFF,0xFF, 0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,
  0xFF,0xFF, 0xFF,0xFF,0xFF,0xFF,
  0x00,0x00};

                try
                {
                    zipStream.Write(endRecordFields, 0, endRecordFields.Length);
                }
                catch
                {

                }
                // Closing flushes buffered bytes to the file; this is reached only when no
                // exception escaped to the outer handler.
                zipStream.Close();
            }
            catch (Exception ex)
            {
                // Any escaping exception lands here: the archive path and message go to the log,
                // and showExtraMessage is set.
                showExtraMessage = true;
                WriteLog("Failed archive \"" + zipFilePath + "\": " + ex.Message);
            }
        }
    }
}
