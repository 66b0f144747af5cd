using System;
using UnityEngine;

namespace UI
{
    // The view that shows one language's choice.
    [Serializable]
    public class LanguageContentView
    {
        public ELanguage m_eName;
        public Transform m_view;
    }
}
