/*
 * Describes a block change sent over SmartFoxServer: a list of coordinates and one block type.
 * ToSFSObject packs each coordinate as three bytes into a byte array, and the ISFSObject
 * constructor unpacks that array and the type byte.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public class NetworkBlockUpdate {
	public List<IntVector3> coords;
	public BlockType blockType;
	
	public NetworkBlockUpdate (List<IntVector3> coords, BlockType blockType) {
		this.coords = coords;
		this.blockType = blockType;
	}
	
	public NetworkBlockUpdate (ISFSObject data) {
		byte[] coordsData = data.GetByteArray("coords").Bytes;
		coords = new List<IntVector3>();

		// Stops at the last full triple, so leftover bytes are ignored; e.g. 7 bytes yield 2
		// coordinates.
		for (int i = 0; i + 2 < coordsData.Length; i += 3) {
			int x = coordsData[i];
			int y = coordsData[i + 1];
			int z = coordsData[i + 2];
			coords.Add(new IntVector3(x, y, z));
		}
		
		byte blockTypeValue = data.GetByte("blockType");
		// Type values not defined in BlockType become BlockType.Error.
		blockType = (System.Enum.IsDefined(typeof(BlockType), blockTypeValue)) ? (BlockType) blockTypeValue : BlockType.Error;
	}
	
	public ISFSObject ToSFSObject () {
		ISFSObject data = new SFSObject();
		
		byte[] coordsData = new byte[coords.Count * 3];
		for (int i = 0; i < coords.Count; i ++) {
			// Each component is cast to a byte, so only 0 to 255 survive unchanged; e.g. 300 wraps
			// to 44.
			coordsData[i * 3] = (byte) coords[i].x;
			coordsData[i * 3 + 1] = (byte) coords[i].y;
			coordsData[i * 3 + 2] = (byte) coords[i].z;
		}
		data.PutByteArray("coords", new ByteArray(coordsData));
		
		data.PutByte("blockType", (byte) blockType);
		
		return data;
	}
}
