/*
 * Plain data pairing a page key with its page type and a detail flag.
 */
using System;

namespace RALLAREX.OBRORO.Forms.Models
{
    public class NavigationItem
    {
        public string PageKey { get; set; }

        public Type PageType { get; set; }

        public bool IsDetail { get; set; }
    }
}
