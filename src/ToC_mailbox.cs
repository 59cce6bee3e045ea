/*
 * Empty request; the reply lists mail gifts and item states.
 */
using System.Collections.Generic;

public class ToS_mailbox : ToS_UBase
{
}

public class ToC_mailbox : ToC_UBase
{
	public List<MailBoxData> gift;
	public List<ItemStateData> items;
}
