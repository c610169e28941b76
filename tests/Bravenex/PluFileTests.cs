/*
 * Checks that PLUWriter.WriteBinary lays items out as 98-byte records, five to a 512-byte block,
 * in the slot given by memory minus one (memory 2 goes to slot 1, memory 5 to slot 4). It also
 * checks that unused slots up to 34 are filled with blank records, and which result codes come
 * back on bad input. Write sends each call to a new temporary file, reads the bytes back and then
 * deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Bravenex.LegacyZendalorHelperClasses;
using Bravenex.LegacyZendalorModel;
using Xunit;

namespace Tests.Bravenex
{
    public class PluFileTests
    {
        /// <summary>
        /// Reads a little-endian 32-bit integer, the form every numeric record field is checked in.
        /// </summary>
        private static int Int(byte[] file, int offset) => BitConverter.ToInt32(file, offset);

        private static byte[]? Write(List<netPLU> items, out CommandResult result)
        {
            // A new Guid per call keeps runs from reading each other's files.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".plu");
            try
            {
                result = PLUWriter.WriteBinary(items, path);
                // Null here means the writer created no file, which is how the failure cases show
                // that nothing was written.
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            finally
            {
                // Runs even when WriteBinary throws, and File.Delete does not fail when the path
                // was never created.
                File.Delete(path);
            }
        }

        [Fact]
        public void WritesItemsAndBlanksAsRecordsFivePerBlockUpToSlot35()
        {
            var items = new List<netPLU>
            {
                new netPLU { memory = 2, prod_id = 1001, price = 125000, discount = 500, name = "سیب قرمز", barcode = "2001001",
                    unit = (byte)'W', tax = 9, change_price = true, purchase_price = 100000, stock = 40, point_order = 7, reserve = 3 },
                new netPLU { memory = 5, prod_id = 1002, price = 45000, name = "Bread", unit = (byte)'Q' },
            };

            var file = Write(items, out var result)!;

            Assert.Equal(CommandResult.OK, result);
            // Only slots 1 and 4 hold items, yet the file has 7 blocks: the table is padded out to
            // 35 slots (0 to 34).
            Assert.Equal(7 * 512, file.Length);
            // Slot p sits in block p / 5 at record p % 5; each block ends with 22 zero bytes.
            var item = 98;
            // The first field holds the slot number, not memory: memory 2 is stored as 1, followed
            // by prod_id, price and discount.
            Assert.Equal(new[] { 1, 1001, 125000, 500 }, new[] { Int(file, item), Int(file, item + 4), Int(file, item + 8), Int(file, item + 12) });
            // This runs before GetEncoding(1256), which on .NET needs a code-page provider to be
            // registered.
            EncodingProviderRegistration.EnsureRegistered();
            var name = Encoding.GetEncoding(1256).GetBytes("سیب قرمز");
            Assert.Equal(name, file[(item + 16)..(item + 16 + name.Length)]);
            // The name is written in code page 1256 from offset 16 and ends with a zero byte; the
            // barcode follows at offset 46.
            Assert.Equal(0, file[item + 16 + name.Length]);
            Assert.Equal("2001001\0", Encoding.ASCII.GetString(file, item + 46, 8));
            // Bytes 66 to 69 hold unit, a fixed 78, tax and change_price as 1; offsets 70 to 81
            // stay zero whatever the input.
            Assert.Equal(new byte[] { (byte)'W', 78, 9, 1 }, file[(item + 66)..(item + 70)]);
            Assert.Equal(new[] { 0, 0, 0, 100000, 40, 7 }, new[] { Int(file, item + 70), Int(file, item + 74), Int(file, item + 78),
                Int(file, item + 82), Int(file, item + 86), Int(file, item + 90) });
            // reserve is a four-byte little-endian value, so 3 becomes 3,0,0,0.
            Assert.Equal(new byte[] { 3, 0, 0, 0 }, file[(item + 94)..(item + 98)]);
            Assert.Equal(4, Int(file, 4 * 98));
            Assert.Equal(1002, Int(file, 4 * 98 + 4));
            // 5 × 98 = 490, so bytes 490 to 511 are the 22 zero bytes that close the block.
            Assert.All(file[490..512], b => Assert.Equal(0, b));

            var blank = 2 * 98;
            // A blank slot still carries its slot number, with zeros up to offset 66 and then the
            // bytes 65,66,0,0.
            Assert.Equal(2, Int(file, blank));
            Assert.Equal(new byte[] { 65, 66, 0, 0 }, file[(blank + 66)..(blank + 70)]);
            Assert.All(file[(blank + 4)..(blank + 66)], b => Assert.Equal(0, b));
            // Slot 5 opens the second block at offset 512, and slot 34 is the last record of block
            // 6.
            Assert.Equal(5, Int(file, 512));
            Assert.Equal(34, Int(file, 6 * 512 + 4 * 98));
            Assert.Equal(66, file[6 * 512 + 4 * 98 + 67]);
        }

        [Fact]
        public void SlotsPastTheTableFillTheLastBlockWithEmptyRecords()
        {
            // Memory 36 means slot 35, which lies past the 35-slot table and forces an eighth
            // block.
            var file = Write(new List<netPLU> { new netPLU { memory = 36, prod_id = 9, price = 10, name = "Last", unit = (byte)'Q' } }, out var result)!;

            Assert.Equal(CommandResult.OK, result);
            Assert.Equal(8 * 512, file.Length);
            Assert.Equal(35, Int(file, 7 * 512));
            // Offset 67 of an item record holds 78, whereas a blank record holds 66 there.
            Assert.Equal(78, file[7 * 512 + 67]);
            for (var slot = 1; slot < 5; slot++)
            {
                var empty = 7 * 512 + slot * 98;
                // Empty records that only pad the last block carry slot 0 and bytes 32,69 at
                // offset 66, which sets them apart from the blank records inside the table.
                Assert.Equal(0, Int(file, empty));
                Assert.Equal(new byte[] { 32, 69 }, file[(empty + 66)..(empty + 68)]);
            }
        }

        [Fact]
        public void NoListEmptyListOrUnwritablePathWritesNothing()
        {
            Assert.Null(Write(null!, out var result));
            Assert.Equal(CommandResult.NullObject, result);
            Assert.Null(Write(new List<netPLU>(), out result));
            Assert.Equal(CommandResult.PLUListEmpty, result);

            var missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "plu.bin");
            // The folder does not exist, so the write fails and returns Failed rather than
            // throwing.
            Assert.Equal(CommandResult.Failed, PLUWriter.WriteBinary(new List<netPLU> { new netPLU { memory = 1, name = "A" } }, missingFolder));
        }
    }
}
