/*
 * Prologue-end request; the reply carries one character's data.
 */
using UnityEngine;

public class ToS_prologend : ToS_UBase
{

}

public class ToC_prologend : ToC_UBase 
{
	public CharacterData myBuddy;
	
}
