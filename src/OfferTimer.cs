using UnityEngine;

public class OfferTimer : MonoBehaviour
{
    /// <summary>
    /// Kept in the profile as OfferActive, 1 or 0.
    /// </summary>
    public bool ActiveOffer
    {
        get { return BaseProfile.instance.OfferActive == 1; }
        set { BaseProfile.instance.OfferActive = value ? 1 : 0; }
    }
}
