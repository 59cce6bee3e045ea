/*
 * Request to open all stages, carrying a star value; the reply is empty.
 */
using UnityEngine;

public class ToC_openallstage : ToC_UBase {
}

public class ToS_openallstage : ToS_UBase {
	public int	star;
}
