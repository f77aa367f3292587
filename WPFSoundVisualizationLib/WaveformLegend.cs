using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFSoundVisualizationLib.WaveForm_Timeline;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// This is the class that is displayed in your project when you see the ToolBox when dragging 
    /// the control onto the form.  
    /// </summary>
    [TemplatePart(Name = "PART_Legend", Type = typeof(Canvas))]
    [Description("Displays the legend for the timeline")]
    [ToolboxItem(true), DisplayName("Waveform Legend")]
    public class WaveformLegend : Control
    {
        private Canvas _legendCanvas;

        private Canvas _spectrumCanvas;

        static WaveformLegend()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WaveformLegend), new FrameworkPropertyMetadata(typeof(WaveformLegend)));
        }

        /// <summary>
        /// I generate a gradient of colors through the range of -100 - 0
        /// </summary>
        /// <param name="height"></param>
        /// <returns></returns>
        private Dictionary<float, Color> GetLegendColors(float height)
        {
            Dictionary<float, Color> _spectrum = new Dictionary<float, Color>();
            float area = height;
            float volume = 100;
            // The step starts at 100/(2*height) and grows by 100/height² per key, so keys are
            // dense near -100 and sparse near 0. With height 50 the steps are 1, 1.04, 1.08 and so
            // on, giving 51 keys from -100 to about -1; 0 itself is not reached.
            float halflife = volume / (area * 2);
            float density = volume / (area * area);
            for (float currentMeter = -volume; currentMeter <= 0; currentMeter += halflife)
            {
                Color clr = HsbHelper.GetColorFromDb(currentMeter, -100f);
                _spectrum[currentMeter] = clr;
                halflife += density;
            }

            return _spectrum;
        }
        /// <summary>
        /// Gets our legend canvas and draws our legend on it
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _legendCanvas = GetTemplateChild("PART_Legend") as Canvas;
            if (_legendCanvas != null)
            {
                // ActualWidth and ActualHeight are usually 0 before layout, so the first legend
                // uses GetLegend's fallback size until SizeChanged rebuilds it.
                _spectrumCanvas = GetLegend((float)ActualWidth, (float)ActualHeight);
                _legendCanvas.Children.Add(_spectrumCanvas);
                SizeChanged += delegate
                {
                    // The old legend is removed first so the legend canvas only ever holds one of
                    // them.
                    _legendCanvas.Children.Remove(_spectrumCanvas);
                    _spectrumCanvas = GetLegend((float)ActualWidth, (float)ActualHeight);
                    _legendCanvas.Children.Add(_spectrumCanvas);
                };
            }
        }
        /// <summary>
        /// Creates and returns a canvas to go in our legend
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private Canvas GetLegend(float width, float height)
        {
            // A width that is NaN or below 20 falls back to MinWidth when that is at least 20,
            // otherwise to 100; height falls back to MinHeight or 20.
            if (float.IsNaN(width) || width < 20)
            {
                width = MinWidth < 20 ? 100 : (float)MinWidth;
            }
            if (float.IsNaN(height) || height < 20)
            {
                height = MinHeight < 20 ? 20 : (float)MinHeight;
            }
            bool Horizontal = width > height;

            // The bitmap spans the long side and half the short side; the colour bands fill only a
            // third of the short side.
            WriteableBitmap _imageBMP = Horizontal ? BitmapFactory.New((int)width, (int)height / 2) : 
                BitmapFactory.New((int)width / 2, (int)height); //generate a new containing bitmap
            Dictionary<float, Color> currentLegend = GetLegendColors(50f);
            float longSide = Horizontal ? width : height; //grab our longer coord.

            _imageBMP.Clear(); //clears our empty writeable bmp
            using (var _bmpContext = _imageBMP.GetBitmapContext())
            {
                // Each key gets an equal band, so 510 pixels over 51
                // keys gives 10 each. The first key (-100) is drawn at the right or bottom end,
                // and the bands move toward 0 at the left or top.
                float singleMeasure = longSide / currentLegend.Count;
                float loc = longSide;

                foreach (float db in currentLegend.Keys)
                {
                    // Any drawing exception ends the loop, and bands not yet drawn stay cleared.
                    try
                    {
                        //draw our legend color band
                        if (Horizontal)
                        {
                            _imageBMP.FillRectangle((int)(loc - singleMeasure), (int)(height / 3), (int)loc, 0, currentLegend[db]);
                        }
                        else
                        {
                            _imageBMP.FillRectangle(0, (int)loc, (int)width / 3, (int)(loc - singleMeasure), currentLegend[db]);
                        }
                        loc -= singleMeasure;
                    }
                    catch { break; }
                }
            }
            Canvas _canvas = new Canvas(); //create a canvas to return

            // Cheight is both the font size and the label offset: a 400 wide horizontal legend
            // gives 20, and a 350 tall vertical one gives 10.
            int Cheight = Horizontal ? (int)(longSide / 20) : (int)(longSide / 35d); //break our measure into 20ths or 35ths
            // The step is Count/10 in integer maths and stays positive only with at least 10 keys;
            // the 51 keys from GetLegendColors(50f) give a step of 5 and 11 labels.
            for (int i = 0; i < currentLegend.Keys.Count; i+= (currentLegend.Keys.Count / 10))
            {
                //draw our legend text
                if (Horizontal)
                {
                    // Label i sits at (1 - i/Count) of the long side, matching the position of its
                    // band.
                    _canvas.Children.Add(new TextBlock()
                    {
                        Margin = new Thickness((1 - ((double)i / (double)currentLegend.Keys.Count)) * (double)width + Cheight, (double)height / 3, 0, 0),
                        Width = (double)width / 10,
                        FontSize = Cheight,
                        Text = string.Format(new System.Globalization.NumberFormatInfo(), "{0:##}", currentLegend.Keys.ToArray()[i])
                    });
                }
                else
                {
                    _canvas.Children.Add(new TextBlock()
                    {
                        Margin = new Thickness((double)width / 3, (1 - ((double)i / (double)currentLegend.Keys.Count)) * (double)height - Cheight, 0, 0),
                        Height = (double)height / 10,
                        Width = (double)width / 3 * 2,
                        FontSize = Cheight,
                        Text = string.Format(new System.Globalization.NumberFormatInfo(), "{0:##.#db}", currentLegend.Keys.ToArray()[i])
                    });
                }
            }

            //draw a final value
            if (Horizontal)
            {
                // The keys stop short of 0, so the 0db end at the left or top gets its own label.
                _canvas.Children.Add(new TextBlock()
                {
                    Margin = new Thickness(0, (double)height / 3, 0, 0),
                    Width = (double)width / 10,
                    FontSize = Cheight,
                    Text = "0db"
                });
            }
            else
            {
                _canvas.Children.Add(new TextBlock()
                {
                    Margin = new Thickness((double)width / 3, 0, 0, 0),
                    Height = (double)height / 10,
                    FontSize = Cheight,
                    Text = "0db"
                });
            }
            //set our margins
            _canvas.Margin = new Thickness(10);
            //add the image to our list and render it.
            _canvas.Children.Add(new Image() { Source = _imageBMP });
            return _canvas;
        }
    }
}
