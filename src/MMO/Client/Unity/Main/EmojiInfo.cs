using System;
using UnityEngine;

namespace MMO.Client.Unity.Main
{
    // An emoji that players send by its tag.
    [Serializable]
    public struct EmojiInfo
    {
        public string m_tag;
        public Sprite m_sprite;
    }
}
