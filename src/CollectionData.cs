/*
 * Plain set record: tier, reward state and timing, skill code, character list.
 */
using System.Collections.Generic;

public class CollectionData
{
	public string setId;
	public int tierNo;
	public int rwdState;
	public int rmnTime;
	public long updTime;
	public int rwdInterval;
	public int rwdCount;
	public string skillCode;
	public List<string> characters;
}
