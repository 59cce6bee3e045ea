/*
 * Empty request; the reply lists remaining counts per mail and the gifts.
 */
using System.Collections.Generic;

public class ToS_gettingmailall : ToS_UBase
{
}

public class ToC_gettingmailall : ToC_UBase
{
	public List<GiftRemainCount> mailbox;
	public List<MailBoxData> gift;
}
