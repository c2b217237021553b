/*
 * Maps bookmark types to their classes, and to the text symbols used to draw them. Create picks
 * the subclass before CustomizableBookmarkList reads a record into it. GetSymbol returns a cached
 * FormattedText for most types. It builds a new coloured one for flags, returns null for types
 * drawn without a symbol, and falls back to a question mark. The symbols use the Webdings,
 * Wingdings and Wingdings 3 fonts, plus a TubeScan font loaded from a file. They are created once,
 * when the class is first used.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using AuxiliaryFunctions.IO;
using TubeContracts.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Hardware;

namespace TubeSystem.Objects.Bookmarks
{
    public static class CustomizableBookmarkFactory
    {
        /// <summary>
        /// Static fields initialise in text order; this symbol and the ones below use the constant
        /// s_PixelsPerDip.
        /// </summary>
        private static FormattedText CameraSymbol = new FormattedText("\uf0b9", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Webdings"), 20, Brushes.Black, s_PixelsPerDip);

        private static FormattedText StartSymbol = new FormattedText("\uf034", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Webdings"), 20, Brushes.Black, s_PixelsPerDip);

        private static FormattedText CameraErrorSymbol = new FormattedText("\uF072", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Webdings"), 20, Brushes.Black, s_PixelsPerDip);
        private static FormattedText PauseEventSymbol = new FormattedText(";", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Webdings"), 20, Brushes.Black, s_PixelsPerDip);
        private static FormattedText StopEventSymbol = new FormattedText("<", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Webdings"), 20, Brushes.Black, s_PixelsPerDip);
        private static FormattedText TimeoutEventSymbol = new FormattedText("¹", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Wingdings"), 20, Brushes.Black, s_PixelsPerDip);
        private static FormattedText MissedTriggerSymbol = new FormattedText("s", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Wingdings 3"), 20, Brushes.Black, s_PixelsPerDip);

        /// <summary>
        /// Must stay above TeachSymbol, because static fields initialise in text order and
        /// TeachSymbol needs this typeface.
        /// </summary>
        private static Typeface TubeScanFont = GetTubeScanFont();
        private static FormattedText TeachSymbol = new FormattedText("A", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, TubeScanFont, 20, Brushes.Black, s_PixelsPerDip);

        /// <summary>
        /// A constant, so the symbols above see 1 although static fields initialise in text order.
        /// </summary>
        private const double s_PixelsPerDip = 1;

        /// <summary>
        /// Types without their own class (MachineStop, Teached, RegistrationMissed) get a plain
        /// BookmarkCustom.
        /// </summary>
        public static ICustomizableBookmark Create(CustomizableBookmarkType type, int repeatIndex)
        {
            switch (type)
            {
                case CustomizableBookmarkType.StripeEvent:
                    return new BookmarkStripeEvent(repeatIndex);
                case CustomizableBookmarkType.ReferenceImage:
                    return new BookmarkReference(repeatIndex);
                case CustomizableBookmarkType.MachineStart:
                    return new BookmarkMachineStart(repeatIndex);
                case CustomizableBookmarkType.Flag:
                    return new BookmarkColoredFlag(repeatIndex);
                default:
                    return new BookmarkCustom(type, repeatIndex);
            }
        }

        public static FormattedText GetSymbol(this ICustomizableBookmark bookmark)
        {
            var type = bookmark.Type;
            switch (type)
            {
                case CustomizableBookmarkType.MachineStart:
                    return StartSymbol;
                case CustomizableBookmarkType.ReferenceImage:
                    return CameraSymbol;
                case CustomizableBookmarkType.Teached:
                    return TeachSymbol;
                case CustomizableBookmarkType.StripeEvent:
                    // Camera events are drawn only when the RollMap settings exist, implement
                    // IRollMapSettings and enable ShowCameraErrors; otherwise the result is null.
                    if ((ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings)?.ShowCameraErrors ?? false)
                    {
                        // Bookmarks of this type come from Create as BookmarkStripeEvent, so the
                        // cast finds EventData.
                        var eventData = (bookmark as BookmarkStripeEvent).EventData;
                        switch (eventData.InfoType)
                        {
                            case StripeInfoType.CameraWasPaused:
                                return PauseEventSymbol;
                            case StripeInfoType.MachineWasStopped:
                                return StopEventSymbol;
                            case StripeInfoType.Error:
                                return CameraErrorSymbol;
                            case StripeInfoType.TimeOut:
                                return TimeoutEventSymbol;
                            case StripeInfoType.MissedTrigger:
                                return MissedTriggerSymbol;
                        }
                        // An InfoType with no symbol leaves the switch and gets the question-mark
                        // fallback, not null.
                        break;
                    }
                    return null;
                case CustomizableBookmarkType.MachineStop:
                    return null;
                case CustomizableBookmarkType.Flag:
                    // Built on every call with the bookmark's pen brush, so the glyph follows the
                    // flag's current colour.
                    return new FormattedText("⚑", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("DejaVu Sans"), 20, bookmark.Pen.Brush, s_PixelsPerDip);
            }
            // Reached by RegistrationMissed and by any unmatched stripe event type.
            return new FormattedText("?", System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 20, Brushes.Black, s_PixelsPerDip);
        }

        private static Typeface GetTubeScanFont()
        {
            // The family name after '#' selects the face inside TubeScan.ttf, found under
            // Directories.PathAssembly.
            return new Typeface(
                new FontFamily(
                    new Uri(Path.Combine(Directories.PathAssembly, "TubeScan.ttf"), UriKind.Absolute), "./#TubeScan"),
                FontStyles.Normal,
                FontWeights.Regular,
                FontStretches.Normal);
        }
    }
}
