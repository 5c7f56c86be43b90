/*
 * Accepts a dropped or externally supplied path and turns it into either a destination folder or a
 * new icon image. A folder with permissions becomes Config.CarpetaDestino, opens in the
 * multi-folder panel and plays the drag sound; a folder.jpg inside it is then loaded as the icon
 * through CambiaImagenIcono. An image file is scaled on a worker thread, the previous design is
 * saved, and the scaled bitmap is handed to PNG positioning. CambiaImagenIcono owns
 * _imagenArrastrada, works on a clone, rotates and composites it over the current colors, and
 * stores the result in the preview and IconoMuestra. Failures are logged, and some also show a
 * message.
 */
using System.Drawing;
using System.IO;
using System.Media;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace CustomFolder4
{
    public partial class MainWindow
    {
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the copy effect; other data leaves the effect as it was.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            // Only the first dropped path is used; the rest are ignored.
            var data = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (data == null || data.Length == 0) return;
            var archivo = data[0];

            ProcesarArchivoArrastrado(archivo);
        }

        internal void CargarCarpetaExterna(string ruta)
        {
            if(string.IsNullOrEmpty(ruta) || !Archivos.EsCarpeta(ruta)) return;             
            ProcesarArchivoArrastrado(ruta);
        }
      
        /// <summary>
        /// The async void wrapper catches everything itself, since an exception escaping an async
        /// void method would be raised on the UI dispatcher instead of reaching a caller.
        /// </summary>
        private async void ProcesarArchivoArrastrado(string archivo)
        {
            try
            {
                await ProcesarArchivoArrastradoAsync(archivo);
            }
            catch (Exception ex)
            {
                Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            }
        }

        private async Task ProcesarArchivoArrastradoAsync(string archivo)
        {

            if (Archivos.EsCarpeta(archivo))
            {
                // A folder without the needed permissions stops here with a message, before any
                // configuration is changed.
                if (!Archivos.PermisosCarpeta(archivo))
                {
                    new Mensaje(Config.MensajeCarpetaInvalida(archivo), Config.ColorTitulo).ShowDialog();
                    return;
                }


                // Appending a backslash makes GetDirectoryName return the folder itself, so
                // GetFileName yields its name even without a trailing separator.
                var nombre = Path.GetFileName(Path.GetDirectoryName(archivo + "\\"));
                Config.CarpetaDestino = archivo;
                _panelMulticarpeta.AbrirYReemplazar(nombre, archivo, this);
                ReproducirSonido();

                //si la carpeta tiene una imagen para el album art la carga
                var albumArt = Path.Combine(archivo, "folder.jpg");
                if (!Archivos.ExisteArchivo(albumArt)) return;
                try
                {
                    // Reading and decoding run off the UI thread; the file is read into memory
                    // first so the decoder works on a MemoryStream rather than the file.
                    var thumb = await Task.Run(() =>
                    {
                        using var ms = new MemoryStream(File.ReadAllBytes(albumArt));
                        using var img = Image.FromStream(ms);
                        return (Bitmap?)Imagenes.ValidarImagen(img, 256, 256);
                    });
                    // If no validated bitmap comes back, the folder stays selected but the icon
                    // image is left unchanged.
                    if (thumb == null) return;
                    Config.ArchivoImagen = true;
                    // The hash is taken from folder.jpg on disk, not from the validated thumbnail.
                    Config.NombreArchivoImagen = Config.ObtenerMd5(albumArt);
                    CambiaImagenIcono(thumb);
                }
                catch (Exception ex)
                {
                    Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
                    new Mensaje(Cadenas.Programa_ErrorCarpetaMusica, Config.ColorTitulo).ShowDialog();
                }
                return;
            }

            var ext = Path.GetExtension(archivo).ToUpperInvariant();
            if (!Archivos.EsImagenArrastrable(archivo)) return;

            try
            {
                // PNG files are passed with soloReducir true, so they are only shrunk, never
                // enlarged.
                var (escalada, md5) = await Task.Run(() => EscalarImagen(archivo, ext == ".PNG"));

                // Backup antes de tocar nada: acción única de guardar la imagen actual.
                GuardarDisenoPrevioPng();

                Config.ArchivoImagen = true;
                Config.NombreArchivoImagen = md5;

                IniciarPosicionamientoPng(escalada);

                ReproducirSonido();
            }
            catch (Exception ex)
            {
                Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
                new Mensaje(Cadenas.Programa_ErrorArchivoImagen, Config.ColorTitulo).ShowDialog();
            }
        }

        private static (Bitmap img, string md5) EscalarImagen(string archivo, bool soloReducir)
        {
            using var ms = new MemoryStream(File.ReadAllBytes(archivo));
            using var src = Image.FromStream(ms);

            // The factor fits the image inside 256×256 keeping its aspect, e.g. 512×256 gives 0.5
            // and 256×128.
            var escala = Math.Min(256.0 / src.Width, 256.0 / src.Height);
            // With soloReducir and a factor of 1 or more the size is kept, e.g. a 100×50 PNG stays
            // 100×50 while a 100×50 JPEG becomes 256×128; the int cast truncates.
            var w = !soloReducir || escala < 1.0 ? (int)(src.Width  * escala) : src.Width;
            var h = !soloReducir || escala < 1.0 ? (int)(src.Height * escala) : src.Height;
            var dest = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using var gd = System.Drawing.Graphics.FromImage(dest);
            gd.DrawImage(src, 0, 0, w, h);

            // The hash is of the source file, so the same file always yields the same name
            // regardless of scaling.
            return (dest, Config.ObtenerMd5(archivo));
        }
        
        private static void ReproducirSonido()
        {
            try
            {
                // A missing resource yields null and the method returns silently; any other
                // failure is only logged.
                var stream = Application.GetResourceStream(
                new Uri("pack://application:,,,/Resources/drag.wav"))
                ?.Stream;
                if (stream == null) return;
                var sound = new SoundPlayer(stream);
                sound.Play();
            }
            catch (Exception ex)
            {
                Log.EscribirError(nameof(ReproducirSonido), ex.ToString());
            }
        }

        private void CambiaImagenIcono(Bitmap bmp, bool yaPosicionada = false)
        {
            // Marks the icon as built from a dropped image rather than a personal icon.
            Config.IconoPersonal = false;

            // Guardar la referencia original antes de sobreescribir con el clon
            if (!ReferenceEquals(_imagenArrastrada, bmp))
                _imagenArrastrada?.Dispose();

            // The previous bitmap is disposed only when a different one arrives, so passing the
            // current bitmap again does not destroy it.
            _imagenArrastrada = bmp;
            _imagenArrastradaPosicionada = yaPosicionada;

            // Clon para no modificar el bitmap original al hacer RotateFlip
            var img = (Bitmap)bmp.Clone();

            // For predefined icon 4, an image not yet positioned is shrunk to
            // DimensionesImagenArrastrada and combined at UbicacionImagenArrastrada.
            if (Config.IdIconoPredefinido == 4 && !yaPosicionada)
            {
                using var preview = (Bitmap)Imagenes.ValidarImagen(bmp,
                    Config.DimensionesImagenArrastrada.Width,
                    Config.DimensionesImagenArrastrada.Height)!;
                var combinado = Imagenes.Combinar(bmp, preview, Config.UbicacionImagenArrastrada);
                // The clone is disposed before being replaced so it does not leak.
                img.Dispose();
                img = combinado;
            }

            // The 90° and 270° modes turn the image the opposite way and 180° stays as is. Every
            // other mode leaves the image unrotated.
            var rotado = _modoRotado switch
            {
                RotateFlipType.Rotate90FlipNone => RotateFlipType.Rotate270FlipNone,
                RotateFlipType.Rotate180FlipNone => RotateFlipType.Rotate180FlipNone,
                RotateFlipType.Rotate270FlipNone => RotateFlipType.Rotate90FlipNone,
                _ => RotateFlipType.RotateNoneFlipNone,
            };
            img.RotateFlip(rotado);

            using var recursos = ObtenerRecursos(IconoPredefinido.Estilo);

            // The flap takes the secondary color in flap mode, otherwise the main color.
            var colorSolapa = Config.EsSolapa ? _colorSecundario : _colorPrincipal;

            // The body is painted with the image over the background (gradient or solid), the flap
            // with the image over a flat color; both are then clipped by the style masks and
            // assembled.
            using var sobreFondo = CompositarSobreFondo(img, _colorPrincipal, _colorSecundario);
            using var sobreColor = CompositarSobreColor(img, colorSolapa);
            using var cuerpo = Imagenes.PintarConImagen(recursos.Mascara1, sobreFondo);
            using var solapa = Imagenes.PintarConImagen(recursos.Mascara2, sobreColor);
            var imagen = Imagenes.ArmarCarpeta(solapa, cuerpo, _modoRotado,
                recursos.Fondo1, recursos.Fondo2, recursos.Final1);

            // Only the rotated working copy is released; _imagenArrastrada keeps the unrotated
            // original for later rebuilds.
            img.Dispose();

            imgIconoMuestra.Source = ToBitmapSource(imagen);
            IconoMuestra.ImagenIcono = imagen;

            // Backup para poder recuperar la imagen al cambiar de estilo
            IconoMuestra.BackupImagen();
        }
        
        // Compone el PNG sobre un color sólido
        private static Bitmap CompositarSobreColor(Bitmap png, Color fondo)
        {
            var dest = new Bitmap(png.Width, png.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using var g = System.Drawing.Graphics.FromImage(dest);
            using var brush = new SolidBrush(fondo);
            g.FillRectangle(brush, 0, 0, png.Width, png.Height);
            g.DrawImage(png, 0, 0);
            return dest;
        }

        // Compone el PNG sobre una imagen de fondo con el gradiente del estilo actual
        private Bitmap CompositarSobreFondo(Bitmap png, Color c1, Color c2)
        {
            // A negative angle means no gradient, so the body falls back to a solid main color.
            if (Config.AnguloDegradado < 0)
                return CompositarSobreColor(png, c1);

            using var gradiente = Imagenes.CrearGradiente(c1, c2, Config.AnguloDegradado);
            var dest = new Bitmap(png.Width, png.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using var g = System.Drawing.Graphics.FromImage(dest);
            // The gradient is stretched to the image size before the image is drawn over it.
            g.DrawImage(gradiente, 0, 0, png.Width, png.Height);
            g.DrawImage(png, 0, 0);
            return dest;
        }

        private void CargarImagenComoIcono(string archivo)
        {
            try
            {
                // Icon files go through IcoToBitmap; every other extension is loaded as a regular
                // bitmap.
                using var raw = Path.GetExtension(archivo).ToUpperInvariant() == ".ICO"
                    ? IcoToBitmap(archivo)
                    : CargarBitmapDesdeArchivo(archivo);
                // The image is validated against 256×256; if nothing comes back, the preview is
                // left as it was.
                var img = Imagenes.ValidarImagen(raw, 256, 256);
                if (img == null) return;
                imgIconoMuestra.Source = ToBitmapSource((Bitmap)img);
                IconoMuestra.ImagenIcono = img;
            }
            catch (Exception ex)
            {
                Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            }
        }
    }
}
