/*
 * Collects the resources that content refers to: fonts, image XObjects, opacity graphics states,
 * hatch patterns and a procedure-set list, all hung off one shared dictionary, dict_. Opacity and
 * pattern sub-dictionaries are attached to dict_ when they are first requested. Fonts and XObjects
 * are copied into dict_ only at serialization. Calls to the Add and Get methods must therefore
 * come before WriteTo or ToString for their entries to appear; later additions show up on the next
 * serialization.
 */
using System.Drawing;
using System.Text;
using App.Resources;
using Pdf.Core;

namespace Helpers
{
    internal class PdfResources : PdfObject
    {
        internal PdfName GetOpacityState(byte alpha)
        {
            // One state exists per alpha value, e.g. alpha 128 is keyed as the prefix followed by
            // 128, so repeated requests reuse the entry.
            var name = new PdfName(ResourceStrings.Text451() + alpha.ToString());
            if (!gdiOpacityDictionary_.ContainsKey(name))
            {
                var state = new PdfDictionary();
                state.Set(new PdfName(ResourceStrings.Text14()), new PdfName(ResourceStrings.Text452()));
                // The same fraction alpha / 255 (128 gives about 0.502) is stored under two keys;
                // the invariant culture keeps a period separator.
                var value = (alpha / 255.0).ToString(ResourceStrings.Text453(), System.Globalization.CultureInfo.InvariantCulture);
                state.Set(new PdfName(ResourceStrings.Text454()), value);
                state.Set(new PdfName(ResourceStrings.Text455()), value);
                gdiOpacityDictionary_.Set(name, state);
            }
            // Re-attached on every call, including when the state already existed.
            dict_.Set(EXTGSTATE, gdiOpacityDictionary_);
            return name;
        }

        internal PdfName AddHatchPattern(PdfDocument document, bool[] pattern, Color color, float scale, float offset)
        {
            // The key encodes every input that shapes the pattern object: one 0 or 1 per cell,
            // then ARGB, scale and offset separated by slashes. Equal inputs therefore map to one
            // shared pattern and name.
            var key = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                key.Append(pattern[i] ? '1' : '0');
            }

            key.Append('/').Append(color.ToArgb()).Append('/').Append(scale).Append('/').Append(offset);
            // Hashtable returns null for a missing key, which marks a first use.
            var name = (PdfName)hatchPatternNames_[key.ToString()];
            if (name == null)
            {
                var hatch = new PdfHatchPattern(pattern, color, scale, offset);
                document.Add(hatch);
                // Count is read before the insertion below, so the third distinct pattern gets the
                // prefix followed by 3.
                name = new PdfName(ResourceStrings.Text110() + (hatchPatternNames_.Count + 1).ToString());
                hatchPatternNames_[key.ToString()] = name;
                hatchPatternDictionary_.Set(name, hatch.GetReference());
            }
            // Re-attached on every call so the pattern dictionary is present once any pattern
            // exists.
            dict_.Set(new PdfName(ResourceStrings.Text456()), hatchPatternDictionary_);
            return name;
        }

        /// <summary>
        /// Top-level resource dictionary; the sub-dictionaries below are placed in it under their
        /// category names.
        /// </summary>
        private PdfDictionary dict_ = new PdfDictionary();
        /// <summary>
        /// Fonts in the order they were first added; their names and references reach
        /// fontDictionary_ only at serialization.
        /// </summary>
        private System.Collections.ArrayList fontList_ = new System.Collections.ArrayList();
        private PdfDictionary fontDictionary_ = new PdfDictionary();
        private PdfDictionary xObjectDictionary_ = new PdfDictionary();
        private PdfDictionary gdiOpacityDictionary_ = new PdfDictionary();
        private PdfDictionary hatchPatternDictionary_ = new PdfDictionary();
        /// <summary>
        /// Maps the string key built in AddHatchPattern to its generated resource name.
        /// </summary>
        private System.Collections.Hashtable hatchPatternNames_ = new System.Collections.Hashtable();
        private PdfArray procSet_ = new PdfArray();
        private static PdfName PROCSET = new PdfName(ResourceStrings.Text458());
        private static PdfName EXTGSTATE = new PdfName(ResourceStrings.Text452());
        private static PdfName GS1 = new PdfName(ResourceStrings.Text459());
        private static PdfName FONT = new PdfName(ResourceStrings.Text434());
        private static PdfName XOBJECT = new PdfName(ResourceStrings.Text444());
        public static readonly PdfName PDF = new PdfName(ResourceStrings.Text232());
        public static readonly PdfName TEXT = new PdfName(ResourceStrings.Text460());
        public static readonly PdfName IMAGE_B = new PdfName(ResourceStrings.Text461());
        public static readonly PdfName IMAGE_C = new PdfName(ResourceStrings.Text462());
        public static readonly PdfName IMAGE_I = new PdfName(ResourceStrings.Text463());

        public PdfResources()
        {
            // The list starts with a name built from the same string as PDF, so it is never empty.
            procSet_.Add(new PdfName(ResourceStrings.Text232()));
        }

        public void AddFont(PdfFont font)
        {
            // IndexOf compares with Equals, so a font already listed is not added twice.
            if (fontList_.IndexOf(font) == -1)
            {
                fontList_.Add(font);
            }
        }

        public void AddXObject(PdfImage image)
        {
            var name = image.Name;
            // An unnamed image gets a generated name, prefix plus count + 1, and that name is
            // stored back on the image. A named image already registered is skipped, while a new
            // named image is registered under its own name.
            if (name == null)
            {
                name = new PdfName(ResourceStrings.Text457() + (xObjectDictionary_.Count + 1).ToString());
                image.Name = name;
            }
            else if (xObjectDictionary_.ContainsKey(name))
            {
                return;
            }

            xObjectDictionary_.Set(name, ((PdfObject)image).GetReference());
        }

        public void AddTextProcSet()
        {
            // Each Add...ProcSet method appends its shared static name only when absent, so
            // repeated calls leave a single entry.
            if (procSet_.IndexOf(TEXT) == -1)
            {
                procSet_.Add(TEXT);
            }
        }

        public void AddImageBProcSet()
        {
            if (procSet_.IndexOf(IMAGE_B) == -1)
            {
                procSet_.Add(IMAGE_B);
            }
        }

        public void AddImageCProcSet()
        {
            if (procSet_.IndexOf(IMAGE_C) == -1)
            {
                procSet_.Add(IMAGE_C);
            }
        }

        public void AddImageIProcSet()
        {
            if (procSet_.IndexOf(IMAGE_I) == -1)
            {
                procSet_.Add(IMAGE_I);
            }
        }

        public override string ToString()
        {
            // Removed and set again so the entry points at the current procSet_.
            dict_.Remove(PROCSET);
            dict_.Set(PROCSET, procSet_);
            // Font references are gathered at output time, so fonts added after an earlier output
            // are included now.
            foreach (PdfFont font in fontList_)
            {
                fontDictionary_.Set(font.Name, font.GetReference());
            }

            // The font entry is left out while no font has been added. Unlike WriteTo, this method
            // does not attach the XObject dictionary.
            if (fontDictionary_.Count > 0)
            {
                dict_.Remove(FONT);
                dict_.Set(FONT, fontDictionary_);
            }

            var writer = new PdfWriter();
            // Produces standalone text: a header line formatted with the object and generation
            // numbers, the dictionary, then a closing line.
            writer.WriteLineFormattedArgs(ResourceStrings.Text23(), ObjectNumber, GenerationNumber);
            writer.WriteLine(dict_.ToString());
            writer.WriteLine(ResourceStrings.Text24());
            return writer.ToString();
        }

        public override void WriteTo(PdfWriter writer)
        {
            dict_.Remove(PROCSET);
            dict_.Set(PROCSET, procSet_);
            foreach (PdfFont font in fontList_)
            {
                fontDictionary_.Set(font.Name, font.GetReference());
            }

            if (fontDictionary_.Count > 0)
            {
                dict_.Remove(FONT);
                dict_.Set(FONT, fontDictionary_);
            }

            // XObjects are attached only once at least one image has been registered.
            if (xObjectDictionary_.Count > 0)
            {
                dict_.Remove(XOBJECT);
                dict_.Set(XOBJECT, xObjectDictionary_);
            }

            WriteHeader(writer);
            dict_.WriteTo(writer);
            WriteFooter(writer);
        }
    }
}
