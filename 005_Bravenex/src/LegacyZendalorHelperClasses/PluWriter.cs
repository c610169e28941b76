using System;
using System.Collections.Generic;
using System.IO;
using Bravenex.LegacyZendalorModel;

namespace Bravenex.LegacyZendalorHelperClasses;

public class PLUWriter {
    public static string LastError { get; set; }
    
    /// <summary>
    /// Orders items by ascending memory slot, the order WriteBinary needs so that gap filling stays
    /// correct.
    /// </summary>
    private static int ComparePluByMemory(netPLU first, netPLU second) {
        if (first.memory == second.memory) {
            return 0;
        }
        if (first.memory < second.memory) {
            return -1;
        }
        return 1;
    }
    
    /// <summary>
    /// Writes all items as fixed records, five per 512-byte block. Slots with no item become blank
    /// records, so a record's position matches its memory slot. The list is expected to be sorted
    /// by memory and to have no duplicate slots. The file at path is created, or overwritten, only
    /// when the list has items.
    /// </summary>
    public static CommandResult WriteBinary(List<netPLU> pluList, string path) {
        byte[] record;
        int index;
        CommandResult result;
		int lastMemory = 0;
		try {
			var buffer = new List<byte>();
			var allPlus = new List<netPLU>();
			var position = 0;
			if (pluList == null) {
				result = CommandResult.NullObject;
			} else if (pluList.Count == 0) {
				result = CommandResult.PLUListEmpty;
			} else {
				using var fileStream = new FileStream(path, FileMode.Create);
				using var binaryWriter = new BinaryWriter(fileStream);
				foreach (var plu in pluList) {
					// Fills every slot between the previous item and this one with a blank record.
					// For example, memories 2 then 5 give blanks for indexes 2 and 3.
					for (index = lastMemory; index < plu.memory - 1; index++) {
						allPlus.Add(netPLU.BlankPLU(index));
					}
					plu.attrib = 78;
					allPlus.Add(plu);
					lastMemory = plu.memory;
				}
				// Pads the table out to 35 slots, so even a short list covers the full range.
				for (index = lastMemory; index < 35; index++) {
					allPlus.Add(netPLU.BlankPLU(index));
				}
				while (position < allPlus.Count) {
					// Each record is 98 bytes, so five records make 490 bytes. The loop below then
					// adds 22 zero bytes to reach one 512-byte block.
					for (index = 0; index < Global.PLU_In_Sector; index++) {
						if (position >= allPlus.Count) {
							// Past the end of the list, the last block is filled with blank
							// records up to slot 35 and with empty records after that.
							record = position <= 34 ? ZendalorHelper.SerializePlu(netPLU.BlankPLU(position + 1)) : ZendalorHelper.SerializePlu(netPLU.EmptyPLU());
						} else {
							record = ZendalorHelper.SerializePlu(allPlus[position]);
						}
						position++;
						buffer.AddRange(record);
					}
					for (var i = buffer.Count % 512; i < 512; i++) {
						buffer.Add(0);
					}
				}
				binaryWriter.Write(buffer.ToArray());
				binaryWriter.Close();
				fileStream.Close();
				result = CommandResult.OK;
			}
		} catch (Exception) {
			// Any I/O or serialization exception is reported only as Failed, and no partial result
			// is returned.
			result = CommandResult.Failed;
		}
		return result;
	}
}
