/*
 * Reads one stage from a BinaryReader in a fixed order: a header of Constants.LEVEL_RESERVED
 * bytes, four separator-ended byte lists, five layers of width*height bytes and four layers of
 * width*extensionHeight bytes. The constructor must consume exactly this much, since anything read
 * next from the same stream starts where it stops. The accessors then index each flat layer as
 * y*width+x, with no bounds check.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One stage of a level file (layout in ThemeFile.cs). Grid accessors take (column, row) with row 0
/// at the top, as stored; extension rows are the supply rows fed in from above.
/// </summary>
public class Level
{
	public int number;
	public int width;
	public int height;
	public int extensionHeight;
	public byte extensiontype;
	public byte mission;
	public int missionParam;
	public int turnCount;
	public uint star3point;
	public int disablebomb;
	public int hurdleLineCount;
	public byte[] shapeset;
	public byte[] initialShapes;
	public byte[] hurdleShapeSet;
	public byte[] optionset;

	byte[][] cells;
	byte[][] extensions;

	public Level(BinaryReader reader)
	{
		byte[] header = reader.ReadBytes(Constants.LEVEL_RESERVED);
		// Each of these header fields is a single byte, so number, width and height are at most
		// 255.
		number = header[0];
		width = header[1];
		height = header[2];
		extensionHeight = header[3];
		extensiontype = header[4];
		mission = header[5];
		// Little-endian 16-bit: bytes 0x34 then 0x12 give 0x1234, that is 4660.
		missionParam = header[6] | header[7] << 8;
		turnCount = header[8] | header[9] << 8;
		// Little-endian 32-bit; the cast to uint keeps a set top bit from reading as a negative
		// number.
		star3point = (uint)(header[10] | header[11] << 8 | header[12] << 16 | header[13] << 24);
		disablebomb = header[14];
		hurdleLineCount = header[15];

		shapeset = readList(reader);
		initialShapes = readList(reader);
		hurdleShapeSet = readList(reader);
		optionset = readList(reader);

		// Layer order is tile value, block type, grade, option and capsule, matching the accessors
		// below.
		cells = new byte[5][];
		for (int i = 0; i < 5; i++)
			cells[i] = reader.ReadBytes(width * height);
		extensions = new byte[4][];
		for (int i = 0; i < 4; i++)
			extensions[i] = reader.ReadBytes(width * extensionHeight);
	}

	// Bytes up to SEPARATOR; an empty list reads as null.
	static byte[] readList(BinaryReader reader)
	{
		List<byte> list = new List<byte>();
		// ReadByte throws EndOfStreamException if the stream ends before a SEPARATOR.
		for (byte b = reader.ReadByte(); b != Constants.SEPARATOR; b = reader.ReadByte())
			list.Add(b);
		return list.Count > 0 ? list.ToArray() : null;
	}

	/// <summary>
	/// Example: with width 9, cell (2, 3) is index 3*9+2 = 29 of its layer.
	/// </summary>
	public byte tileValue(int x, int y) { return cells[0][y * width + x]; }
	public byte blockType(int x, int y) { return cells[1][y * width + x]; }
	public byte blockGrade(int x, int y) { return cells[2][y * width + x]; }
	public byte blockOption(int x, int y) { return cells[3][y * width + x]; }
	public byte blockCapsule(int x, int y) { return cells[4][y * width + x]; }

	public byte extensionType(int x, int y) { return extensions[0][y * width + x]; }
	public byte extensionGrade(int x, int y) { return extensions[1][y * width + x]; }
	public byte extensionOption(int x, int y) { return extensions[2][y * width + x]; }
	public byte extensionCapsule(int x, int y) { return extensions[3][y * width + x]; }
}
