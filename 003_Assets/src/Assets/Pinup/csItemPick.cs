/*
 * Shows one shop item's price, level, stock and apply or in-use state, and handles the free-ads
 * item 7099. Redraw hides the gold, mana and in-use markers, then fills them from the item's
 * prices and group. For 7099, the first click requests a reward video, and Update plays it once it
 * becomes available after any click. For XtraSkill items, SetInfo halves the purchase button and
 * places an apply button beside it.
 */
using UnityEngine;

public class csItemPick : csInAppCharge
{
    public Transform gold, mana;
    public csMsText txtPrice, txtCount, txtBuy, txtApply, txtLevel;
    public GameObject goPurchase, goApply, goInUse;

    /// <summary>
    /// The flag is static, so the ads request is made once across every csItemPick and the label
    /// logic sees it everywhere.
    /// </summary>
    static protected bool bAdsPrepare = false;

    public override void SetInfo( ShopItem info, Texture img)
    {
        base.SetInfo(info, img);

        if (info.group == csItemHelper.Group.XtraSkill)
        {
            // rescale for 2 button layout
            Vector3 scl = goPurchase.transform.localScale;
            Vector3 sclTxt = txtApply.transform.localScale;

            // Each button gets half width, and its text is doubled in x so the label keeps its
            // size. The buttons then shift by half the new scale in opposite directions.
            scl.x *= 0.5f;
            sclTxt.x *= 2;

            goPurchase.transform.localScale = scl;
            goPurchase.transform.Translate(scl.x/2, 0, 0);

            goPurchase.GetComponentInChildren<csMsText>().transform.localScale = sclTxt;

            goApply.SetActive(true);
            goApply.transform.localScale = scl;
            goApply.transform.Translate(-scl.x/2, 0, 0);

            txtApply.transform.localScale = sclTxt;
        }
    }

    bool bPlayWhenReady = false;
    public void Update()
    {
        switch (info.id)
        {
            case 7099:  // Ads for free
                {
                    txtBuy.UpdateText( csText.get(
                        ( csGameHelper.IsRewardVideoAvailable() || !bAdsPrepare ) ?
                        csText.Type.ADS_PREPARING : csText.Type.ADS_FREE1P ));

                    // A click made before the video was ready is honoured on the first frame one
                    // is available, then cleared so the video plays once.
                    if(bPlayWhenReady)
                    if (csGameHelper.IsRewardVideoAvailable())
                    {
                        csGameHelper.ShowRewardVideo();
                        bPlayWhenReady = false;
                    }
                }
                break;
        }
    }

    public override bool OnClick(int idButton, object param)
    {
        if (idButton == 0)
        {
            switch (info.id)
            {
                case 7099:  // Ads for free
                    bPlayWhenReady = true;
                    if (!bAdsPrepare)
                    {
                        txtBuy.UpdateText(csText.get(csText.Type.ADS_PREPARING));
                        csGameHelper.makeupVideoAds();
                        bAdsPrepare = true;
                    }
                    // The result is false while no video is ready, but bPlayWhenReady stays set so
                    // Update can play it later.
                    return csGameHelper.IsRewardVideoAvailable();
            }
        }

        return base.OnClick(idButton, param);
    }

    public override void Redraw()
    {
        gold.gameObject.SetActive(false);
        mana.gameObject.SetActive(false);

        goInUse.SetActive(false);

        // When both prices are set, both icons show and txtPrice ends up with the gold figure. The
        // format groups thousands, e.g. 12500 as 12,500 in a comma culture.
        if (info.nManaStone > 0)
        {
            mana.gameObject.SetActive( true );
            txtPrice.UpdateText( string.Format("{0:#,#0}", info.nManaStone));
        }
        if (info.nGold > 0)
        {
            gold.gameObject.SetActive(true);
            txtPrice.UpdateText(string.Format("{0:#,#0}", info.nGold));
        }

        txtLevel.UpdateText( ( info.nRequiredLevel ) > 0 ? "Lv." + info.nRequiredLevel : string.Empty);

        // This is the default label, replaced for the ads item just below.
        txtBuy.UpdateText(csText.get(csText.Type.INAPP_PURCHASE));

        switch (info.id)
        {
            case 7099:  // Ads for free
                txtBuy.UpdateText(csText.get(csText.Type.ADS_PREPARING));
                break;
        }

        switch (info.group)
        {
            case csItemHelper.Group.Gold:
            default:
                break;

            case csItemHelper.Group.XtraSkill:
                txtCount.gameObject.SetActive(true);
                txtCount.UpdateText("x" + csItemHelper.GetStock(info.id));

                // button / color tag
                {
                    // An item counts as applied when the focused unit's third aux slot holds item
                    // id minus 7100; for example, id 7103 matches typeAux[2] value 3.
                    bool bApplied = ((int)csCommandCenter.unitFocused.typeAux[2] == (info.id - 7100));
                    // The text holds two labels split by '/': the first for not applied, the
                    // second for applied.
                    txtApply.UpdateText(csText.get(csText.Type.GARAGE_ITEM_ACTION).Split(new char[] { '/' })[bApplied ? 1 : 0]);
                    txtInfo.UpdateText(bApplied ? csText.get(csText.Type.GARAGE_INSTALLED) : string.Empty);
                    goInUse.SetActive(bApplied);
                }
                break;

            case csItemHelper.Group.SkinTexture:
            case csItemHelper.Group.Flag:

                // When csItemHelper.IsValid accepts the id, the price and purchase button are
                // hidden and apply is offered instead; otherwise the purchase layout stays.
                if (csItemHelper.IsValid(info.id))
                {
                    // remove pucharse
                    goPurchase.SetActive(false);

                    gold.gameObject.SetActive(false);
                    mana.gameObject.SetActive(false);
                    txtPrice.gameObject.SetActive(false);

                    // setup action
                    goApply.SetActive(true);
                    txtApply.UpdateText(csText.get(csText.Type.FR_APPLY_CHANGE));
                    
                    // color tag
                    if (info.group == csItemHelper.Group.SkinTexture)
                    {
                        // A skin is marked in use only when a unit is focused and its skin id
                        // matches; a flag compares with the player's flag.
                        if (csCommandCenter.unitFocused)
                            goInUse.SetActive(csCommandCenter.unitFocused.spec.GetSkinItemID() == info.id);
                    }
                    else // (info.group == csItemHelper.Group.Flag)
                    {
                        goInUse.SetActive(csGame.my.flag == info.id);
                    }
                }
                break;
        }
    }
}
