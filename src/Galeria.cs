using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace CustomFolder4
{
    internal class Galeria
    {
        private const string Barra = "/";
        private const string Retrobarra = "\\";
        /// <summary>
        /// Subfolder names joined to carpetaAplicacion in Pagina; each maps to one of the three
        /// lists below and one page section.
        /// </summary>
        private const string Iconos = "Icons";
        private const string Art = "Art";
        private const string Emblemas = "Emblems";

        /// <summary>
        /// Static lists persist between calls; each is cleared only when its folder exists, so a
        /// folder that has gone missing leaves that list with the paths from the previous call.
        /// </summary>
        private static readonly List<string> ListaCreaciones = [];
        private static readonly List<string> ListaIconos = [];
        private static readonly List<string> ListaEmblemas = [];

        /// <summary>
        /// carpetaAplicacion is the root holding the Art, Icons and Emblems subfolders; the method
        /// writes the page and then launches it, returning nothing.
        /// </summary>
        public static void Pagina(string carpetaAplicacion)
        {
            var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dataPath = Path.Combine(roaming, "CustomFolder");

            // The data folder must exist before the StreamWriter below can create the HTML file
            // inside it.
            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);

            var archivoGeneradoEnHtml = Path.Combine(dataPath, "CFGallery.html");

            if (Archivos.ExisteCarpeta(Path.Combine(carpetaAplicacion, Art)))
            {
                ListaCreaciones.Clear();
                // Paths are added in the order GetFiles returns them, and that order becomes the
                // card order in the section.
                foreach (string archivo in Directory.GetFiles(Path.Combine(carpetaAplicacion, Art), "*.ico"))
                    ListaCreaciones.Add(archivo);
            }

            if (Archivos.ExisteCarpeta(Path.Combine(carpetaAplicacion, Iconos)))
            {
                ListaIconos.Clear();
                foreach (string archivo in Directory.GetFiles(Path.Combine(carpetaAplicacion, Iconos), "*.ico"))
                    ListaIconos.Add(archivo);
            }

            if (Archivos.ExisteCarpeta(Path.Combine(carpetaAplicacion, Emblemas)))
            {
                ListaEmblemas.Clear();
                foreach (string archivo in Directory.GetFiles(Path.Combine(carpetaAplicacion, Emblemas), "*.png"))
                    ListaEmblemas.Add(archivo);
            }

            // Any page left from an earlier run is removed before the new one is written.
            if (Archivos.ExisteArchivo(archivoGeneradoEnHtml))
                Archivos.EliminarArchivo(archivoGeneradoEnHtml);

            // The writer is disposed at the end of the block, so the file is flushed and closed
            // before Process.Start hands it to the browser.
            using (var sw = new StreamWriter(archivoGeneradoEnHtml, false, Encoding.UTF8))
            {
                sw.Write("<!DOCTYPE html><html lang=\"en\"><head>");
                sw.Write("<meta charset=\"UTF-8\">");
                sw.Write("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1.0\">");
                // The favicon is inlined as a data URI, so the page needs no image file next to
                // it.
                sw.Write("<link rel=\"icon\" type=\"image/png\" href=\"" + FaviconDataUri() + "\" sizes=\"64x64\">");
                sw.Write("<title>CustomFolder Gallery</title>");
                // These lines load the Outfit web font used by the h2 rule in Css; without network
                // access the headings fall back to system-ui.
                sw.Write("<link rel=\"preconnect\" href=\"https://fonts.googleapis.com\">");
                sw.Write("<link rel=\"preconnect\" href=\"https://fonts.gstatic.com\" crossorigin>");
                sw.Write("<link href=\"https://fonts.googleapis.com/css2?family=Outfit:wght@300;400&display=swap\" rel=\"stylesheet\">");
                sw.Write("<style>" + Css() + "</style>");
                sw.Write("</head><body>");

                sw.Write("<nav class=\"topbar\">");
                sw.Write("<div class=\"topbar__inner\">");
                sw.Write("<div class=\"topbar__left\"><a href=\"https://www.vendor.example/\" target=\"_blank\"><img class=\"nav-logo-img\" src=\"" + LogoDataUri() + "\" alt=\"CustomFolder\"></a></div>");
                sw.Write("<div class=\"links\">");
                // These hrefs target the ids passed to WriteSection; a section with no files is
                // never written, so its link then points at nothing.
                sw.Write("<a href=\"#creaciones\">" + Cadenas.webSeccionArt + "</a>");
                sw.Write("<a href=\"#iconos\">" + Cadenas.webSeccionIconos + "</a>");
                sw.Write("<a href=\"#emblemas\">" + Cadenas.webSeccionEmblemas + "</a>");
                sw.Write("</div>");
                // The button starts with no colour; the second script block sets its background on
                // load.
                sw.Write("<div class=\"topbar__right\"><button id=\"color-cycle-btn\" title=\"Change card color\"></button></div>");
                sw.Write("</div></nav>");

                sw.Write("<div class=\"content\">");
                // Sections appear in this fixed order whatever the order of the navigation links.
                WriteSection(sw, "creaciones", Cadenas.webSeccionArt, ListaCreaciones);
                WriteSection(sw, "iconos", Cadenas.webSeccionIconos, ListaIconos);
                WriteSection(sw, "emblemas", Cadenas.webSeccionEmblemas, ListaEmblemas);
                sw.Write("</div>");

                // The lightbox starts hidden through the CSS display:none and is filled in by
                // openLB with the clicked card's image.
                sw.Write("<div id=\"lightbox\">");
                sw.Write("<div id=\"lightbox-card\">");
                sw.Write("<div id=\"close\">&#x2715;</div>");
                sw.Write("<img id=\"lightbox-img\" src=\"\" alt=\"\">");
                // The button has no href; its click handler is assigned each time the lightbox
                // opens.
                sw.Write("<a id=\"download-btn\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 14 14\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"M7 1v8M4 6l3 3 3-3M2 12h10\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/></svg>Download</a>");
                sw.Write("</div></div>");

                sw.Write("<script>");
                sw.Write("(function(){");
                sw.Write("var lb=document.getElementById('lightbox');");
                sw.Write("var img=document.getElementById('lightbox-img');");
                sw.Write("var dl=document.getElementById('download-btn');");
                sw.Write("var close=document.getElementById('close');");
                // openLB first sets display to flex and only adds the show class on the next
                // frame, so the browser renders the hidden state first and the opacity transition
                // in the CSS can run.
                sw.Write("function openLB(src,name){");
                sw.Write("img.src=src;");
                sw.Write("lb.style.display='flex';");
                sw.Write("requestAnimationFrame(function(){lb.classList.add('show');});");
                // Each open replaces dl.onclick, so the button always downloads the image most
                // recently shown, using a temporary anchor whose download attribute is the
                // original file name.
                sw.Write("dl.onclick=function(){var a=document.createElement('a');a.href=src;a.download=name;a.click();};");
                sw.Write("}");
                // Removing show starts the fade-out, and the timeout then sets display back to
                // none, so the lightbox stops covering the page once hidden.
                sw.Write("function closeLB(){lb.classList.remove('show');setTimeout(function(){lb.style.display='none';},200);}");
                sw.Write("document.querySelectorAll('.card').forEach(function(c){");
                // Reads the data-src and data-name attributes written by WriteSection; a card
                // without an img does nothing.
                sw.Write("c.addEventListener('click',function(){var i=c.querySelector('img');if(i)openLB(i.dataset.src,i.dataset.name);});");
                sw.Write("});");
                sw.Write("close.onclick=closeLB;");
                // Only clicks on the dimmed backdrop itself close the lightbox; clicks inside the
                // card have a different target.
                sw.Write("lb.onclick=function(e){if(e.target===lb)closeLB();};");
                sw.Write("document.addEventListener('keydown',function(e){if(e.key==='Escape')closeLB();});");
                sw.Write("}());");
                // The scrolled class turns on past 10 pixels of scroll and drives the
                // body.scrolled .topbar__inner rule in Css.
                sw.Write("window.addEventListener('scroll',function(){document.body.classList.toggle('scrolled',window.scrollY>10);});");
                sw.Write("(function(){");
                // cc is the palette for card image backgrounds, and ci is the index of the colour
                // in use.
                sw.Write("var cc=['#eaeaea','rgba(250,128,114,1)','#2F3F60','#FFD67D','#A84B3D'];");
                sw.Write("var ci=0;");
                sw.Write("var btn=document.getElementById('color-cycle-btn');");
                // The border of the button matches its fill, except for the first, light grey
                // colour, which gets a faint dark border so the button stays visible against the
                // light bar.
                sw.Write("function applyCC(){var c=cc[ci];document.querySelectorAll('.card-img').forEach(function(el){el.style.background=c;});btn.style.background=c;btn.style.borderColor=c==='#eaeaea'?'rgba(0,0,0,0.15)':c;}");
                // ci wraps with the modulo: after the fifth colour, (4+1)%5 is 0, so the first
                // colour returns.
                sw.Write("btn.onclick=function(){ci=(ci+1)%cc.length;applyCC();};");
                // Called once at load so cards and button show the first colour before any click.
                sw.Write("applyCC();");
                sw.Write("}());");
                sw.Write("</script>");
                sw.Write("</body></html>");
            }

            // UseShellExecute must be true for a document path to open in its associated program;
            // with false, Process.Start would try to run the HTML file as an executable.
            Process.Start(new ProcessStartInfo(archivoGeneradoEnHtml) { UseShellExecute = true });
        }

        private static string LogoDataUri() =>
            ImagenDataUri("pack://application:,,,/Resources/BannerH.png");

        private static string FaviconDataUri() =>
            ImagenDataUri("pack://application:,,,/Resources/favicon.png");

        private static string ImagenDataUri(string packUri)
        {
            var info = System.Windows.Application.GetResourceStream(new Uri(packUri));
            using var recurso = info?.Stream;
            using var ms = new MemoryStream();
            recurso?.CopyTo(ms);
            return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Writes one titled grid of cards for the paths in lista, using id as the anchor target
        /// for the navigation links; an empty list writes nothing at all.
        /// </summary>
        private static void WriteSection(StreamWriter w, string id, string titulo, List<string> lista)
        {
            if (lista.Count == 0) return;
            w.Write("<div class=\"section-block\" id=\"" + id + "\">");
            w.Write("<h2>" + titulo + "</h2>");
            // The count is written with the English word items whatever the interface language,
            // for example 12 items.
            w.Write($"<p class=\"subtitle\">{lista.Count} items</p>");
            w.Write("<div class=\"samples-grid\">");
            foreach (var ruta in lista)
            {
                var nombreArchivo = Path.GetFileName(ruta);
                var nombreSinExtension = Path.GetFileNameWithoutExtension(ruta);
                // For C:\App\Art\folder.ico this yields ICO, shown as the type badge on the card.
                var extension = Path.GetExtension(ruta).TrimStart('.').ToUpperInvariant();
                var uri = "file:///" + ruta.Replace("%", "%25").Replace("\\", "/").Replace(" ", "%20").Replace("#", "%23");
                // Both names are HTML-encoded because they end up in attribute values and in
                // element text.
                var nombreEnc = WebUtility.HtmlEncode(nombreArchivo);
                var nombreMostrar = WebUtility.HtmlEncode(nombreSinExtension);
                w.Write("<div class=\"card\">");
                // The same URI goes into src for the thumbnail and into data-src for the lightbox;
                // onerror hides an image that fails to load.
                w.Write($"<div class=\"card-img\"><img src=\"{uri}\" data-src=\"{uri}\" data-name=\"{nombreEnc}\" alt=\"{nombreMostrar}\" onerror=\"this.style.display='none';\"></div>");
                w.Write($"<div class=\"file-row\"><div class=\"file-type\">{extension}</div><div class=\"card-name\">{nombreMostrar}</div></div>");
                w.Write("</div>");
            }
            w.Write("</div></div>");
        }

        /// <summary>
        /// Inline stylesheet for the whole page, written into the head by Pagina; its class and id
        /// selectors must match the markup and script written there.
        /// </summary>
        private static string Css() =>
            "*{box-sizing:border-box;margin:0;padding:0}" +
            "html,body{min-height:100%}" +
            "body{font-family:system-ui,-apple-system,Segoe UI,Roboto,Arial,sans-serif;" +
            "background:" +
            "radial-gradient(circle at 85% 10%,rgba(100,100,100,0.08) 0%,transparent 45%)," +
            "radial-gradient(circle at 15% 20%,rgba(255,255,255,0.9) 0%,transparent 55%)," +
            "radial-gradient(circle at 50% 90%,rgba(0,0,0,0.04) 0%,transparent 60%)," +
            "linear-gradient(180deg,#ffffff 0%,#f3f4f6 100%);" +
            "background-attachment:fixed;" +
            "color:#0f1115}" +
            ".topbar{position:sticky;top:0;z-index:1000;padding:14px 18px}" +
            ".topbar__inner{position:relative;display:flex;align-items:center;justify-content:space-between;" +
            "padding:10px 14px;border-radius:18px;" +
            "background:rgba(255,255,255,0.55);" +
            "backdrop-filter:blur(22px);-webkit-backdrop-filter:blur(22px);" +
            "border:1px solid rgba(255,255,255,0.35);" +
            "box-shadow:0 10px 30px rgba(0,0,0,0.08),inset 0 1px 0 rgba(255,255,255,0.6);" +
            "transition:.3s ease}" +
            "body.scrolled .topbar__inner{transform:scale(0.98);background:rgba(255,255,255,0.75);" +
            "box-shadow:0 20px 60px rgba(0,0,0,0.12)}" +
            ".topbar__left{display:flex;align-items:center;gap:10px}" +
            ".topbar__right{display:flex;align-items:center}" +
            "#color-cycle-btn{width:28px;height:28px;border-radius:50%;border:2px solid rgba(0,0,0,0.15);" +
            "cursor:pointer;transition:.2s;padding:0;outline:none}" +
            "#color-cycle-btn:hover{transform:scale(1.15)}" +
            ".nav-logo-img{height:58px;width:auto;display:block}" +
            ".links{position:absolute;left:50%;transform:translateX(-50%);" +
            "display:flex;gap:6px;padding:6px;border-radius:999px;background:rgba(0,0,0,0.04)}" +
            ".links a{text-decoration:none;font-size:12px;font-weight:700;letter-spacing:.08em;" +
            "text-transform:uppercase;padding:8px 12px;border-radius:999px;" +
            "color:rgba(10,10,15,0.6);transition:.25s ease}" +
            ".links a:hover{background:rgba(255,255,255,0.8);transform:translateY(-1px);color:#111}" +
            ".links a.active{background:#fff;color:#111;box-shadow:0 10px 25px rgba(0,0,0,0.08)}" +
            ".content{padding:42px 34px 70px;max-width:1400px;margin:0 auto}" +
            ".section-block{margin-bottom:48px}" +
            "h2{font-size:30px;font-weight:300;font-family:'Outfit',system-ui,sans-serif;color:#888;letter-spacing:.08em;text-transform:uppercase;margin-bottom:6px}" +
            ".subtitle{font-size:13px;color:rgba(0,0,0,.35);margin-bottom:4px;font-family:system-ui,-apple-system,sans-serif}" +
            ".samples-grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(230px,1fr));gap:22px;margin-top:22px}" +
            ".card{display:flex;flex-direction:column;border-radius:18px;overflow:hidden;" +
            "background:linear-gradient(145deg,#ffffff,#f7f7f7);" +
            "border:1px solid rgba(0,0,0,0.06);" +
            "box-shadow:0 10px 25px rgba(0,0,0,0.06);" +
            "cursor:pointer;transition:transform .35s ease,box-shadow .35s ease;" +
            "opacity:0;transform:translateY(12px);animation:fadeUp .5s ease forwards}" +
            ".card:hover{box-shadow:0 0 10px rgba(0,0,0,0.7);background:#eaeaea;border-color:transparent}" +
            ".card:nth-child(1){animation-delay:.05s}.card:nth-child(2){animation-delay:.1s}.card:nth-child(3){animation-delay:.15s}.card:nth-child(4){animation-delay:.2s}" +
            ".card-img{height:210px;min-height:210px;flex-shrink:0;display:flex;align-items:center;justify-content:center}" +
            ".card-img img{max-width:85%;max-height:85%;object-fit:contain;transition:transform .4s ease}" +
            ".card:hover img{transform:scale(1.04)}" +
            ".file-row{display:flex;align-items:center;justify-content:center;gap:10px;margin:10px 12px 14px}" +
            ".file-type{font-size:10px;font-weight:800;letter-spacing:.12em;color:#111;padding:4px 8px;border-radius:999px;" +
            "background:rgba(0,0,0,0.06);border:1px solid rgba(0,0,0,0.08);backdrop-filter:blur(10px)}" +
            ".card-name{font-size:11px;font-weight:700;overflow:hidden;text-overflow:ellipsis;white-space:nowrap;max-width:120px}" +
            "#lightbox{display:none;position:fixed;inset:0;background:rgba(0,0,0,0.35);backdrop-filter:blur(6px);z-index:999;align-items:center;justify-content:center;" +
            "opacity:0;transform:scale(1.02);transition:all .25s ease}" +
            "#lightbox.show{opacity:1;transform:scale(1)}" +
            "#lightbox-card{position:relative;background:#fff;border-radius:18px;padding:28px 24px 24px;" +
            "width:360px;display:flex;flex-direction:column;align-items:center;gap:16px;" +
            "transform:translateY(10px);animation:pop .25s ease forwards}" +
            "@keyframes pop{to{transform:translateY(0)}}" +
            "#lightbox-img{width:280px;height:280px;object-fit:contain;background:#fff}" +
            "#download-btn{display:inline-flex;align-items:center;gap:8px;padding:10px 20px;border-radius:10px;background:#111;color:#fff;font-size:13px;font-weight:700;text-decoration:none;cursor:pointer;transition:.2s}" +
            "#download-btn:hover{transform:translateY(-1px)}" +
            "#download-btn svg{flex-shrink:0}" +
            "#close{position:absolute;top:12px;right:14px;width:28px;height:28px;border-radius:50%;" +
            "background:rgba(0,0,0,0.06);border:none;cursor:pointer;font-size:14px;color:rgba(0,0,0,0.5);" +
            "display:flex;align-items:center;justify-content:center;transition:.2s}" +
            "#close:hover{background:rgba(0,0,0,0.12);transform:scale(1.1)}" +
            "@keyframes fadeUp{to{opacity:1;transform:translateY(0)}}";
    }
}
