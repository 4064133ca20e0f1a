// Stand-in for SharePoint (see FarmStore.cs): reads solution packages (.wsp), which are cabinet files,
// stored or MSZIP-compressed, and the manifest.xml and feature.xml files in them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static class Cabinet
    {
        /// <summary>The files of the cabinet by name ('/' separated, lower case).</summary>
        internal static Dictionary<string, byte[]> Read(byte[] cabinet)
        {
            var reader = new BinaryReader(new MemoryStream(cabinet));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
                throw new InvalidDataException("The solution file is not a cabinet.");
            reader.BaseStream.Position = 16;
            uint filesOffset = reader.ReadUInt32();
            reader.BaseStream.Position = 26;
            int folderCount = reader.ReadUInt16(), fileCount = reader.ReadUInt16(), flags = reader.ReadUInt16();
            reader.BaseStream.Position = 36;
            int headerReserve = 0, folderReserve = 0, dataReserve = 0;
            if ((flags & 4) != 0)
            {
                headerReserve = reader.ReadUInt16();
                folderReserve = reader.ReadByte();
                dataReserve = reader.ReadByte();
                reader.BaseStream.Position += headerReserve;
            }
            var folders = new List<byte[]>();
            long folderTable = reader.BaseStream.Position;
            for (int i = 0; i < folderCount; i++)
            {
                reader.BaseStream.Position = folderTable + i * (8 + folderReserve);
                uint dataOffset = reader.ReadUInt32();
                int blocks = reader.ReadUInt16(), compression = reader.ReadUInt16() & 0xF;
                var content = new MemoryStream();
                reader.BaseStream.Position = dataOffset;
                for (int b = 0; b < blocks; b++)
                {
                    reader.ReadUInt32();
                    int size = reader.ReadUInt16();
                    reader.ReadUInt16();
                    reader.BaseStream.Position += dataReserve;
                    byte[] block = reader.ReadBytes(size);
                    // The cabinet format also defines Quantum and LZX compression, but this reader
                    // takes only uncompressed (type 0) and MSZIP (type 1) folders and throws on
                    // any other type.
                    if (compression == 0)
                        content.Write(block, 0, block.Length);
                    else if (compression == 1)
                        using (var inflate = new DeflateStream(new MemoryStream(block, 2, block.Length - 2), CompressionMode.Decompress))
                            inflate.CopyTo(content);
                    else
                        throw new InvalidDataException("Unsupported cabinet compression.");
                }
                folders.Add(content.ToArray());
            }
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            reader.BaseStream.Position = filesOffset;
            for (int i = 0; i < fileCount; i++)
            {
                int size = (int)reader.ReadUInt32(), offset = (int)reader.ReadUInt32(), folder = reader.ReadUInt16();
                reader.BaseStream.Position += 6;
                var name = new List<byte>();
                for (byte c = reader.ReadByte(); c != 0; c = reader.ReadByte())
                    name.Add(c);
                files[Normalize(Encoding.UTF8.GetString(name.ToArray()))] = folders[folder].Skip(offset).Take(size).ToArray();
            }
            return files;
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').TrimStart('/').ToLowerInvariant();
        }

        static XElement Xml(Dictionary<string, byte[]> files, string name)
        {
            byte[] content;
            if (!files.TryGetValue(Normalize(name), out content))
                throw new InvalidDataException(name + " is missing from the solution package.");
            using (var stream = new MemoryStream(content))
                return XElement.Load(stream);
        }

        static IEnumerable<XElement> Named(XElement manifest, string localName)
        {
            return manifest.Descendants().Where(e => e.Name.LocalName == localName);
        }

        internal static XElement Manifest(byte[] package)
        {
            return Xml(Read(package), "manifest.xml");
        }

        internal static bool HasWebApplicationResource(XElement manifest)
        {
            return Named(manifest, "Assembly").Any(a => a.Attr("DeploymentTarget") == "WebApplication") || Named(manifest, "ApplicationResourceFile").Any();
        }

        /// <summary>The first file the manifest names that the package lacks, or null.</summary>
        internal static string MissingFile(byte[] package)
        {
            Dictionary<string, byte[]> files = Read(package);
            return Xml(files, "manifest.xml").Descendants().Select(e => e.Attr("Location")).Where(l => l != null)
                .FirstOrDefault(l => !files.ContainsKey(Normalize(l)));
        }

        /// <summary>The Feature elements of the package's feature manifests.</summary>
        internal static IEnumerable<XElement> Features(byte[] package)
        {
            Dictionary<string, byte[]> files = Read(package);
            return Named(Xml(files, "manifest.xml"), "FeatureManifest").Select(f => Xml(files, f.Attr("Location"))).ToList();
        }
    }
}
