/*
 * Decompresses an LZMA file into another file with SharpCompress's LzmaStream. It reads the
 * 13-byte header, then streams the rest of the input through the decoder in 80 KB chunks,
 * reporting progress as the share of compressed input consumed.
 */
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace ZipTool
{
    /// <summary>
    /// LZMA压缩文件工具
    /// </summary>
    public class ZipCompressTool
    {
        /// <summary>
        /// 解压LZMA文件：5字节属性，8字节文件长度（全为1时长度未知，以结束标记收尾），然后是压缩数据
        /// </summary>
        public static void DecompressFileLZMA(string inFile, string outFile, Action<float> progress = null)
        {
            using (FileStream input = File.OpenRead(inFile))
            {
                byte[] properties = new byte[5];
                byte[] sizeBytes = new byte[8];
                // ReadExactly throws if the file is shorter than the 5 + 8 header bytes.
                input.ReadExactly(properties, 0, properties.Length);
                input.ReadExactly(sizeBytes, 0, sizeBytes.Length);
                // Eight bytes that are all 0xFF read as -1, the unknown-length case in the summary
                // above.
                long outSize = BitConverter.ToInt64(sizeBytes, 0);

                using (LzmaStream lzma = new LzmaStream(properties, input, input.Length - input.Position, outSize))
                using (FileStream output = File.Create(outFile))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = lzma.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        if (progress != null)
                            progress((float)input.Position / input.Length);
                    }
                }
            }
        }
    }
}
