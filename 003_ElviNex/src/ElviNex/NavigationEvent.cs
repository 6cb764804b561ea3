/*
 * Message that names the type to navigate to, with an optional numeric id, string id or video
 * request.
 */
using CalviNor.ManageAPI;
using System;

namespace ElviNex
{
    public class NavigationEvent
    {
        public Type TypeToNavigateTo { get; set; }
        public int? ItemId { get; set; }
        public string ItemIdString { get; set; }
        public VideoRequest ItemValue { get; set; }
    }
}
