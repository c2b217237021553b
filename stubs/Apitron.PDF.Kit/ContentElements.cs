// Stand-in for Apitron PDF Kit (not served): the content element types the callers switch over.
// Content streams are not parsed, so the enumerators list no elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Apitron.PDF.Kit.FixedLayout.Resources;
using Apitron.PDF.Kit.FixedLayout.Resources.XObjects;

namespace Apitron.PDF.Kit.FixedLayout.ContentElements
{
    public enum ElementType
    {
        InlineImage,
        DrawingOperation,
        RasterImage,
        Shading,
        Form,
        Text
    }

    [Flags]
    public enum DrawingOperationType
    {
        FillPath = 1,
        StrokePath = 2
    }

    public interface IContentElementsEnumerator : IEnumerable<ContentElement>
    {
    }

    internal sealed class ContentElementsEnumerator : IContentElementsEnumerator
    {
        public IEnumerator<ContentElement> GetEnumerator() => Enumerable.Empty<ContentElement>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ContentElement
    {
        public abstract ElementType ElementType { get; }

        /// <summary>
        /// Removes the element from its content.
        /// </summary>
        public void Remove()
        {
            throw new NotSupportedException("Content elements are not parsed by this stand-in");
        }
    }

    public class DrawingContentElement : ContentElement
    {
        public override ElementType ElementType => ElementType.DrawingOperation;

        public DrawingOperationType OperationType { get; internal set; }

        public string StrokingColorSpaceID { get; internal set; }

        public string NonStrokingColorSpaceID { get; internal set; }
    }

    public class TextContentElement : ContentElement
    {
        public override ElementType ElementType => ElementType.Text;

        public string StrokingColorSpaceID { get; internal set; }

        public string NonStrokingColorSpaceID { get; internal set; }
    }

    public class ShadingContentElement : ContentElement
    {
        public override ElementType ElementType => ElementType.Shading;

        public Shading Shading { get; internal set; }
    }

    public class FormContentElement : ContentElement
    {
        public override ElementType ElementType => ElementType.Form;

        public FixedContent FormXObject { get; internal set; }
    }
}
