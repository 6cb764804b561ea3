// Stand-in for the SharpKml package (not served here): the KML elements that 001_DordeDor's
// MainWindow builds, and a serializer that writes them as a KML 2.2 document.
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Dom.GX;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace SharpKml.Base
{
    /// <summary>
    /// A point, constructed latitude first; KML writes it longitude first.
    /// </summary>
    public class Vector
    {
        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        internal double Latitude { get; }
        internal double Longitude { get; }
    }

    /// <summary>
    /// An orientation; KML writes it as "heading tilt roll".
    /// </summary>
    public class Angle
    {
        public Angle(double tilt, double heading, double roll)
        {
            Tilt = tilt;
            Heading = heading;
            Roll = roll;
        }

        internal double Tilt { get; }
        internal double Heading { get; }
        internal double Roll { get; }
    }

    /// <summary>
    /// A colour held as aabbggrr, the order KML writes it in.
    /// </summary>
    public struct Color32
    {
        private uint abgr;

        public static Color32 Parse(string value)
        {
            return new Color32 { abgr = uint.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture) };
        }

        public override string ToString()
        {
            return abgr.ToString("x8", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Writes the document in KML 2.2's element order, numbers in the invariant culture.
    /// </summary>
    public class Serializer
    {
        private const string KmlNamespace = "http://www.opengis.net/kml/2.2";
        private const string GxNamespace = "http://www.google.com/kml/ext/2.2";

        public void Serialize(Kml kml, Stream stream)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var xml = XmlWriter.Create(stream, settings))
            {
                xml.WriteStartElement("kml", KmlNamespace);
                xml.WriteAttributeString("xmlns", "gx", null, GxNamespace);
                if (kml.Feature != null)
                {
                    // Only a Folder root holding Placemarks is written; SharpKml's serializer
                    // writes whatever Feature tree the Kml holds.
                    WriteFolder(xml, kml.Feature);
                }
                xml.WriteEndElement();
            }
        }

        private static void WriteFolder(XmlWriter xml, Folder folder)
        {
            xml.WriteStartElement("Folder", KmlNamespace);
            WriteName(xml, folder.Name);
            foreach (var placemark in folder.Features)
            {
                xml.WriteStartElement("Placemark", KmlNamespace);
                WriteName(xml, placemark.Name);
                if (placemark.Description != null)
                {
                    // The description is always written empty, because this stub's Description has
                    // no text; SharpKml's Description carries a Text property that goes into the
                    // element.
                    xml.WriteElementString("description", KmlNamespace, "");
                }
                foreach (var style in placemark.Styles)
                {
                    WriteStyle(xml, style);
                }
                if (placemark.Geometry != null)
                {
                    WriteTrack(xml, placemark.Geometry);
                }
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        private static void WriteName(XmlWriter xml, string name)
        {
            if (name != null)
            {
                xml.WriteElementString("name", KmlNamespace, name);
            }
        }

        private static void WriteStyle(XmlWriter xml, Style style)
        {
            xml.WriteStartElement("Style", KmlNamespace);
            if (style.Id != null)
            {
                xml.WriteAttributeString("id", style.Id);
            }
            if (style.Icon != null)
            {
                xml.WriteStartElement("IconStyle", KmlNamespace);
                xml.WriteElementString("color", KmlNamespace, style.Icon.Color.ToString());
                if (style.Icon.Icon != null)
                {
                    xml.WriteStartElement("Icon", KmlNamespace);
                    xml.WriteElementString("href", KmlNamespace, style.Icon.Icon.Href.ToString());
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            if (style.Line != null)
            {
                xml.WriteStartElement("LineStyle", KmlNamespace);
                xml.WriteElementString("color", KmlNamespace, style.Line.Color.ToString());
                xml.WriteElementString("width", KmlNamespace, Number(style.Line.Width));
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// gx:Track holds all its when elements, then all gx:coord, then all gx:angles.
        /// </summary>
        private static void WriteTrack(XmlWriter xml, Track track)
        {
            xml.WriteStartElement("Track", GxNamespace);
            foreach (var when in track.Whens)
            {
                xml.WriteElementString("when", KmlNamespace, XmlConvert.ToString(when, XmlDateTimeSerializationMode.RoundtripKind));
            }
            foreach (var coordinate in track.Coordinates)
            {
                xml.WriteElementString("coord", GxNamespace, $"{Number(coordinate.Longitude)} {Number(coordinate.Latitude)} 0");
            }
            foreach (var angle in track.Angles)
            {
                xml.WriteElementString("angles", GxNamespace, $"{Number(angle.Heading)} {Number(angle.Tilt)} {Number(angle.Roll)}");
            }
            xml.WriteEndElement();
        }

        private static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}

namespace SharpKml.Dom
{
    public class Kml
    {
        public Folder Feature { get; set; }
    }

    public class Folder
    {
        public string Name { get; set; }
        /// <summary>
        /// Features is internal here, so callers can only add to it; SharpKml exposes a container's
        /// features publicly.
        /// </summary>
        internal List<Placemark> Features { get; } = new List<Placemark>();

        public void AddFeature(Placemark feature)
        {
            Features.Add(feature);
        }
    }

    public class Placemark
    {
        public string Name { get; set; }
        public Description Description { get; set; }
        public Track Geometry { get; set; }
        internal List<Style> Styles { get; } = new List<Style>();

        public void AddStyle(Style style)
        {
            Styles.Add(style);
        }
    }

    /// <summary>
    /// An empty description; the caller sets no text.
    /// </summary>
    public class Description
    {
    }

    public class Style
    {
        public string Id { get; set; }
        public IconStyle Icon { get; set; }
        public LineStyle Line { get; set; }
    }

    public class IconStyle
    {
        public Color32 Color { get; set; }
        public IconLink Icon { get; set; }

        public class IconLink
        {
            public IconLink(Uri href)
            {
                Href = href;
            }

            internal Uri Href { get; }
        }
    }

    public class LineStyle
    {
        public Color32 Color { get; set; }
        public double Width { get; set; }
    }
}

namespace SharpKml.Dom.GX
{
    /// <summary>
    /// A gx:Track: its times, points and angles are added in step, one of each per point.
    /// </summary>
    public class Track
    {
        internal List<DateTime> Whens { get; } = new List<DateTime>();
        internal List<Vector> Coordinates { get; } = new List<Vector>();
        internal List<Angle> Angles { get; } = new List<Angle>();

        public void AddWhen(DateTime when)
        {
            Whens.Add(when);
        }

        public void AddCoordinate(Vector coordinate)
        {
            Coordinates.Add(coordinate);
        }

        public void AddAngle(Angle angle)
        {
            Angles.Add(angle);
        }
    }
}
