/*
 * Main window logic for the image list, the selected area and the algorithm parameter panel. The
 * images list and the thumbnail selector are filled together, so a selector index addresses the
 * same image in the list. Changes to the selection or the image refresh the status bar and the
 * optional histogram and profile windows through OnSelectedAreaChanged. BuildAlgorithmPanel builds
 * input controls from the selected algorithm's method parameters, and CheckCanExecute enables Run
 * only when all inputs are valid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImageProcessingTool.Algorithms;
using ImageUI;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using Image = Brilato.Core.ImageProcessing.Image;

namespace ImageProcessingTool
{
    /// <summary>
    /// The image list, the selected area and the algorithm panel of the main window.
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// AddImage only reapplies the previous area for KeepRoi.
        /// </summary>
        public enum AddImageType
        {
            /// <summary>The selected area stays where the new image has the same size.</summary>
            Simple,

            /// <summary>The selected area stays whatever the size of the new image.</summary>
            KeepRoi
        }

        /// <summary>
        /// The kind of input control built for a parameter type; the member names are also the keys
        /// of controlCounter.
        /// </summary>
        private enum ControlType
        {
            CheckBox,
            ComboBox,
            TextBoxPoint,
            TextBoxRectangle,
            TextBoxNumeric,
            TextBoxLarge
        }

        /// <summary>
        /// Positions match the thumbnails in imageSelector, because AddImage and UpdateImage change
        /// both at the same index.
        /// </summary>
        private readonly List<Image> images = new List<Image>();
        private readonly List<TagObject> tagObjects = new List<TagObject>();
        private readonly List<int> verticalBorderPositions = new List<int>();
        private readonly Dictionary<string, int> controlCounter = new Dictionary<string, int>();
        /// <summary>
        /// Types without an entry have no control kind. Image parameters get a combo box, which
        /// BuildAlgorithmPanel fills with image names.
        /// </summary>
        private readonly Dictionary<Type, ControlType> mapParameterToControl = new Dictionary<Type, ControlType>
        {
            { typeof(bool), ControlType.CheckBox },
            { typeof(Image), ControlType.ComboBox },
            { typeof(Point), ControlType.TextBoxPoint },
            { typeof(Rectangle), ControlType.TextBoxRectangle },
            { typeof(int), ControlType.TextBoxNumeric },
            { typeof(short), ControlType.TextBoxNumeric },
            { typeof(long), ControlType.TextBoxLarge },
            { typeof(double), ControlType.TextBoxLarge },
            { typeof(float), ControlType.TextBoxLarge },
            { typeof(decimal), ControlType.TextBoxLarge },
            { typeof(string), ControlType.TextBoxLarge }
        };
        private int iterations = 1;

        public FormMain()
        {
            InitializeComponent();
            // The drawing context needs pictureBoxMain, so it can only be created after
            // InitializeComponent.
            drawingContext = new DrawingContextImageProcessingTool(pictureBoxMain);
            drawingContext.SelectedAreaChanged += OnSelectedAreaChanged;
            drawingContext.ImagePointClicked += OnImagePointClicked;
            drawingContext.PixelPointed += OnPixelPointed;
            imageSelector = new ImageSelector(panelThumbs);
            imageSelector.SelectionChanged += OnImageSelected;
            ClearControlCounter();
            comboBoxAlgorithms.Items.AddRange(AlgorithmsBase.FindAll().ToArray<object>());
        }

        /// <summary>
        /// The selected image; null when the list is empty.
        /// </summary>
        internal Image CurrentImage => imageSelector.SelectedIndex >= 0 && imageSelector.SelectedIndex < images.Count ? images[imageSelector.SelectedIndex] : null;

        /// <summary>
        /// The image before the selected one in the list; null for the first.
        /// </summary>
        internal Image ImageBeforeCurrent => imageSelector.SelectedIndex > 0 && imageSelector.SelectedIndex <= images.Count ? images[imageSelector.SelectedIndex - 1] : null;

        /// <summary>
        /// The selected area; the whole current image when none is selected.
        /// </summary>
        internal Rectangle Roi => drawingContext.SelectedArea.IsEmpty && CurrentImage != null ? CurrentImage.Domain : drawingContext.SelectedArea;

        private AlgorithmsBase SelectedAlgorithm => comboBoxAlgorithms.SelectedItem as AlgorithmsBase;

        /// <summary>
        /// The 'as' cast yields null when the registered service has another type.
        /// </summary>
        private IDistortionService DistortionService => ServiceExtensions.Services[ServiceType.Distortion] as IDistortionService;

        /// <summary>
        /// Saves the image into the folder DebugImages below the working folder, when that folder exists.
        /// </summary>
        public static void SaveDebugImage(Image image, string name)
        {
            if (Directory.Exists(DebugImagesDir))
                image.Save(Path.Combine(DebugImagesDir, name + ".png"));
        }

        /// <summary>
        /// Adds the image to the list and shows it; null is left out.
        /// </summary>
        private void AddImage(Image image, AddImageType addImageType = AddImageType.Simple)
        {
            if (image == null)
                return;
            // The area is read before the image is added so that KeepRoi can put it back
            // afterwards.
            var roi = drawingContext.SelectedArea;
            images.Add(image);
            // An unnamed image is labelled by its list count after adding, so the third one is
            // shown as "image3".
            imageSelector.Add(image.Bitmap, image.Name ?? "image" + images.Count);
            if (addImageType == AddImageType.KeepRoi)
                drawingContext.SetSelectedArea(roi, false);
            // The status bar and the open windows are refreshed even when adding doesn't change
            // the selection.
            OnSelectedAreaChanged();
        }

        internal void LoadImages(IEnumerable<string> fileNames)
        {
            foreach (var fileName in fileNames)
                AddImage(new Image(fileName, 0, 0));
        }

        /// <summary>
        /// Saves every image as "number_name.png" into the folder.
        /// </summary>
        internal void SaveAllImages(string folder)
        {
            for (var i = 0; i < images.Count; i++)
                images[i].Save(Path.Combine(folder, $"{i}_{images[i].Name}.png"));
        }

        private Image FindImage(string name)
        {
            // When names repeat, only the first image with that name is found.
            return images.FirstOrDefault(i => i.Name == name);
        }

        private void UpdateImage(string name, Bitmap bitmap)
        {
            // The name must be in the list, because FindIndex gives −1 and the indexer then
            // throws. The entry and its thumbnail are replaced at the same position.
            var index = images.FindIndex(i => i.Name == name);
            images[index] = new Image(bitmap, name);
            imageSelector.Update(index, bitmap);
        }

        private void ClearControlCounter()
        {
            controlCounter.Clear();
            // Every ControlType name is reset to 0.
            foreach (ControlType type in Enum.GetValues(typeof(ControlType)))
                controlCounter[type.ToString()] = 0;
        }

        private void CheckCanExecute()
        {
            // Run is enabled only with an algorithm selected and every input control valid.
            buttonRun.Enabled = SelectedAlgorithm != null && ValidateInputOfAllControls();
        }

        private void OnSelectedAreaChanged()
        {
            var roi = Roi;
            toolStripStatusLabelRoiValue.Text = $"{roi.X}, {roi.Y}, {roi.Width}, {roi.Height}";
            if (CurrentImage != null)
                histoWindow?.UpdateHistogram(CurrentImage, roi);
            grayValueProfileWindow?.UpdateProfile();
        }

        private void OnImageSelected(int index)
        {
            var image = images[index];
            drawingContext.Image = image.Bitmap;
            toolStripStatusLabelWidth.Text = image.Width.ToString();
            toolStripStatusLabelHeight.Text = image.Height.ToString();
            toolStripStatusLabelSelected.Text = image.Name;
            drawingContext.Redraw();
            // This runs last so that the status bar and the windows use the newly shown image.
            OnSelectedAreaChanged();
        }

        private void OnImagePointClicked(Point point)
        {
            if (!waitForImagePoint)
                return;
            // The flag is reset before the action runs, so the action can start another point
            // request.
            waitForImagePoint = false;
            menuStrip1.Enabled = true;
            panelThumbs.Enabled = true;
            Cursor = Cursors.Default;
            imagePointAction?.Invoke(point);
        }

        private void OnPixelPointed(Point point, Color color)
        {
            toolStripStatusLabelX.Text = point.X.ToString();
            toolStripStatusLabelY.Text = point.Y.ToString();
            toolStripStatusLabelR.Text = color.R.ToString();
            toolStripStatusLabelG.Text = color.G.ToString();
            toolStripStatusLabelB.Text = color.B.ToString();
        }

        /// <summary>
        /// Enlarges the roi of <paramref name="image"/> by <paramref name="scale"/> into
        /// <paramref name="upsampled"/> (8 bit gray, nearest neighbour). An exception is shown and
        /// swallowed.
        /// </summary>
        private void ProcessUpsampling(Image image, Rectangle roi, Size scale, Image upsampled)
        {
            try
            {
                var upsampling = new ImagingCore.Upsampling();
                var source = image.Lock();
                var target = upsampled.Lock();
                // Both images are locked for pointer access while the routine reads the source
                // area and writes the enlarged target.
                upsampling.Gray2GrayNN_cpu(source.Scan0, source.Stride, roi, target.Scan0, target.Stride, scale);
                image.Unlock(source);
                upsampled.Unlock(target);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Upsampling error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BuildAlgorithmPanel()
        {
            // The old controls are removed first, so an empty algorithm selection leaves an empty
            // panel.
            ClearAll();
            var algorithm = SelectedAlgorithm;
            if (algorithm == null)
                return;
            var posY = 0;
            foreach (var method in algorithm.Methods)
                posY = BuildMethodSectionOnUI(algorithm, method.Name, method.GetParameters().ToList(), posY);
            foreach (var combo in panelMethods.Controls.OfType<ComboBox>())
            {
                var parameterType = ((TagObject)combo.Tag).Parameter.ParameterType;
                // Enum parameters list their names, all others the image names, with null names
                // shown as empty text.
                combo.Items.AddRange(parameterType.IsEnum ? Enum.GetNames(parameterType) : images.Select(i => i.Name ?? string.Empty).ToArray<object>());
                if (combo.Items.Count > 0)
                    combo.SelectedIndex = 0;
            }
            panelMethods.Invalidate();
            drawingContext.Redraw();
            // Run is enabled only after the combos have a default selection.
            CheckCanExecute();
        }

        private void comboBoxAlgorithms_SelectedIndexChanged(object sender, EventArgs e)
        {
            BuildAlgorithmPanel();
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = DialogImageFormatString, Multiselect = true })
            {
                // The start folder is used only when it exists, and several files can be loaded at
                // once.
                if (Directory.Exists(InitialImageDirectory))
                    dialog.InitialDirectory = InitialImageDirectory;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    LoadImages(dialog.FileNames);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!CheckHasImage(out var image))
                return;
            using (var dialog = new SaveFileDialog { Filter = "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG (*.jpg)|*.jpg", FileName = image.Name })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    image.Save(dialog.FileName);
            }
        }

        private void saveAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveAllImages(dialog.SelectedPath);
            }
        }

        private void cropToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckHasImage(out var image))
                AddImage(image.Crop(Roi, image.Name + "_crop"));
        }

        private void cloneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckHasImage(out var image))
                AddImage(image.Clone(image.Name + "_clone"));
        }
    }
}
