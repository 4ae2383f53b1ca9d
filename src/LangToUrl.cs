/*
 * Unity component pairing a language name with a website URL.
 */
using UnityEngine;
using GAS.GameIndependent.Shared.Lang;

public class LangToUrl : MonoBehaviour
{

    public string languageName;
    public string websiteUrl;

}
