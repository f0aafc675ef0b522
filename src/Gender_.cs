using UnityEngine;


/// <summary>
/// This is distinct from GoogleMobileAds.Api.Gender, whose numbers differ: FEMALE is 0 here but 2
/// there.
/// </summary>
public enum Gender_
{
    // NOTE: the numerical values are arbitrary. Just try to be consistent.
    FEMALE,
    MALE,
    UNKNOWN_GENDER
};
