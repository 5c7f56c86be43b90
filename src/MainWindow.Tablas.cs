using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinForms = System.Windows.Forms;
using IOPath = System.IO.Path;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;
using Color = System.Drawing.Color;

namespace CustomFolder4
{
    public partial class MainWindow : VentanaBase
    {
        /// <summary>
        /// Lookups ignore case with an ordinal comparison, so "E001" and "e001" both match, and the
        /// result does not depend on the current culture. A repeated entry would be ignored by the
        /// set rather than raise an error.
        /// </summary>
        private static readonly HashSet<string> _nombresNumericos = new(StringComparer.OrdinalIgnoreCase)
        {
            "e001",
            "e002",
            "e003",
            "e004",
            "e005",
            "e006",
            "e007",
            "e008",
            "e009",
            "e010",
            "e011"
        };
        /// <summary>
        /// Membership is decided by the whole name, not by its first letter: g006 and g007 belong
        /// to this group even though their prefix differs from the b entries. Case is ignored here
        /// as in the other groups.
        /// </summary>
        private static readonly HashSet<string> _nombresEstados = new(StringComparer.OrdinalIgnoreCase)
        {
            "b001",
            "b002",
            "b003",
            "b004",
            "b005",
            "b006",
            "g006",
            "g007"
        };
        /// <summary>
        /// Same case-insensitive matching as the other name groups. A name missing from every group
        /// matches none of them.
        /// </summary>
        private static readonly HashSet<string> _nombresDirecciones = new(StringComparer.OrdinalIgnoreCase)
        {
            "a001",
            "a002",
            "a003",
            "a004"
        };
        /// <summary>
        /// Same case-insensitive matching as the other name groups. Each name listed here should
        /// not also appear in another group if it is meant to have a single kind.
        /// </summary>
        private static readonly HashSet<string> _nombresColores = new(StringComparer.OrdinalIgnoreCase)
        {
            "c001",
            "c002",
            "c003",
            "c004",
            "c005",
            "c006",
            "c007"
        };
        /// <summary>
        /// The numbers in the comments count from 1 while the array counts from 0, so theme 1 is
        /// Temas[0] and theme 26 is Temas[25]. Inserting or removing an entry shifts the index of
        /// every later theme. Theme 7 is the only theme that overrides Plantilla (5). Theme 19
        /// overrides Giro (1) and Paleta (4) but keeps the default Plantilla 1.
        /// </summary>
        private static readonly TemaColor[] Temas = new[]
        {
            new TemaColor(            //1
                Color.FromArgb(224, 178,  77),      //Color principal
                Color.FromArgb(250, 233, 195),      //Color secundario
                Color.FromArgb(232, 208, 163),      //Color inicial del fondo
                Color.FromArgb(225, 184,  90),      //Color de muestra de la plantilla
                49
            ),
            new TemaColor(            //2
                Color.FromArgb(190, 169, 148),      //Color principal
                Color.FromArgb(229, 204, 179),      //Color secundario
                Color.FromArgb(234, 220, 207),      //Color inicial del fondo
                Color.FromArgb(221, 203, 184),      //Color de muestra de la plantilla
                156
            ),
            new TemaColor(            //3
                Color.FromArgb(100, 137, 180),      //Color principal
                Color.FromArgb(221, 236, 248),      //Color secundario
                Color.FromArgb(188, 212, 238),      //Color inicial del fondo
                Color.FromArgb(141, 180, 224),      //Color de muestra de la plantilla
                270
            ),
            new TemaColor(            //4
                Color.FromArgb(179, 198, 208),      //Color principal
                Color.FromArgb(215, 227, 236),      //Color secundario
                Color.FromArgb(222, 230, 237),      //Color inicial del fondo
                Color.FromArgb(212, 221, 227),      //Color de muestra de la plantilla
                90
            ),
            new TemaColor(            //5
                Color.FromArgb( 91, 141, 164),      //Color principal
                Color.FromArgb(166, 198, 215),      //Color secundario
                Color.FromArgb( 33,  72, 106),      //Color inicial del fondo
                Color.FromArgb( 41,  82, 115),      //Color de muestra de la plantilla
                83,
                true                                //Menu oscuro
            ),
            new TemaColor(            //6
                Color.FromArgb(255, 154, 162),      //Color principal
                Color.FromArgb( 31,  73, 125),      //Color secundario
                Color.FromArgb(255, 255, 255),      //Color inicial del fondo
                Color.FromArgb(250, 250, 250),      //Color de muestra de la plantilla
                48
            ),
            new TemaColor(            //7
                Color.FromArgb(228, 182, 190),      //Color principal
                Color.FromArgb(252, 230, 235),      //Color secundario
                Color.FromArgb( 45,  47,  52),      //Color inicial del fondo
                Color.FromArgb( 53,  56,  64),      //Color de muestra de la plantilla
                174,
                true,                               //Menu oscuro
                0,
                0,
                5
            ),
            new TemaColor(            //8
                Color.FromArgb(241, 168, 151),      //Color principal
                Color.FromArgb(231, 195, 183),      //Color secundario
                Color.FromArgb(245, 234, 225),      //Color inicial del fondo
                Color.FromArgb(242, 230, 219),      //Color de muestra de la plantilla
                101
            ),
            new TemaColor(            //9
                Color.FromArgb(232, 154, 134),      //Color principal
                Color.FromArgb(251, 215, 205),      //Color secundario
                Color.FromArgb(242, 184, 165),      //Color inicial del fondo
                Color.FromArgb(233, 167, 146),      //Color de muestra de la plantilla
                56
            ),
            new TemaColor(            //10
                Color.FromArgb(231, 179, 168),      //Color principal
                Color.FromArgb(242, 208, 199),      //Color secundario
                Color.FromArgb(242, 221, 207),      //Color inicial del fondo
                Color.FromArgb(239, 211, 197),      //Color de muestra de la plantilla
                79
            ),
            new TemaColor(            //11
                Color.FromArgb(204, 132, 103),      //Color principal
                Color.FromArgb(242, 193, 167),      //Color secundario
                Color.FromArgb(243, 208, 184),      //Color inicial del fondo
                Color.FromArgb(234, 180, 148),      //Color de muestra de la plantilla
                48
            ),
            new TemaColor(            //12
                Color.FromArgb(170, 170, 170),      //Color principal
                Color.FromArgb(221, 221, 221),      //Color secundario
                Color.FromArgb(227, 227, 227),      //Color inicial del fondo
                Color.FromArgb(218, 218, 218),      //Color de muestra de la plantilla
                82
            ),
            new TemaColor(            //13
                Color.FromArgb(122, 130, 143),      //Color principal
                Color.FromArgb(184, 190, 200),      //Color secundario
                Color.FromArgb( 94, 104, 119),      //Color inicial del fondo
                Color.FromArgb(116, 126, 142),      //Color de muestra de la plantilla
                193,
                true                                //Menu oscuro
            ),
            new TemaColor(            //14
                Color.FromArgb(251, 195, 188),      //Color principal
                Color.FromArgb(199, 206, 234),      //Color secundario
                Color.FromArgb(217, 217, 217),      //Color inicial del fondo
                Color.FromArgb(215, 215, 215),      //Color de muestra de la plantilla
                48
            ),
            new TemaColor(            //15
                Color.FromArgb(140, 142, 214),      //Color principal
                Color.FromArgb(209, 210, 244),      //Color secundario
                Color.FromArgb(184, 188, 227),      //Color inicial del fondo
                Color.FromArgb(142, 145, 214),      //Color de muestra de la plantilla
                90
            ),
            new TemaColor(            //16
                Color.FromArgb(207, 175, 212),      //Color principal
                Color.FromArgb(226, 203, 230),      //Color secundario
                Color.FromArgb(221, 212, 232),      //Color inicial del fondo
                Color.FromArgb(214, 200, 224),      //Color de muestra de la plantilla
                78
            ),
            new TemaColor(            //17
                Color.FromArgb(166, 118, 174),      //Color principal
                Color.FromArgb(224, 194, 230),      //Color secundario
                Color.FromArgb(221, 209, 230),      //Color inicial del fondo
                Color.FromArgb(205, 169, 216),      //Color de muestra de la plantilla
                48
            ),
            new TemaColor(            //18
                Color.FromArgb(169, 185, 176),      //Color principal
                Color.FromArgb(199, 216, 207),      //Color secundario
                Color.FromArgb(198, 222, 212),      //Color inicial del fondo
                Color.FromArgb(179, 200, 190),      //Color de muestra de la plantilla
                48
            ),
            new TemaColor(            //19
                Color.FromArgb(166, 166, 166),      //Color principal
                Color.FromArgb( 89,  89,  89),      //Color secundario
                Color.FromArgb( 27,  27,  27),      //Color inicial del fondo
                Color.FromArgb( 36,  36,  36),      //Color de muestra de la plantilla
                104,
                true,                               //Menu oscuro
                1,
                4
            ),
            new TemaColor(            //20
                Color.FromArgb(201, 133, 133),      //Color principal
                Color.FromArgb(246, 209, 209),      //Color secundario
                Color.FromArgb(235, 202, 202),      //Color inicial del fondo
                Color.FromArgb(224, 154, 154),      //Color de muestra de la plantilla
                94
            ),
            new TemaColor(            //21
                Color.FromArgb( 59, 114, 132),      //Color principal
                Color.FromArgb(153, 198, 210),      //Color secundario
                Color.FromArgb( 31,  86, 104),      //Color inicial del fondo
                Color.FromArgb( 43, 106, 124),      //Color de muestra de la plantilla
                248,
                true                                //Menu oscuro
            ),
            new TemaColor(            //22
                Color.FromArgb(155, 205, 214),      //Color principal
                Color.FromArgb(188, 228, 232),      //Color secundario
                Color.FromArgb(200, 227, 232),      //Color inicial del fondo
                Color.FromArgb(166, 208, 216),      //Color de muestra de la plantilla
                270
            ),
            new TemaColor(            //23
                Color.FromArgb(184, 207, 205),      //Color principal
                Color.FromArgb(214, 228, 210),      //Color secundario
                Color.FromArgb(220, 229, 220),      //Color inicial del fondo
                Color.FromArgb(211, 221, 212),      //Color de muestra de la plantilla
                101
            ),
            new TemaColor(            //24
                Color.FromArgb(131, 140,  80),      //Color principal
                Color.FromArgb(220, 229, 183),      //Color secundario
                Color.FromArgb(199, 199, 142),      //Color inicial del fondo
                Color.FromArgb(178, 186, 120),      //Color de muestra de la plantilla
                79
            ),
            new TemaColor(            //25
                Color.FromArgb(122,  43,  69),      //Color principal
                Color.FromArgb(204, 120, 148),      //Color secundario
                Color.FromArgb(106,  31,  43),      //Color inicial del fondo
                Color.FromArgb(122,  43,  57),      //Color de muestra de la plantilla
                270,
                true                                //Menu oscuro
            ),
            new TemaColor(            //26
                Color.FromArgb(250, 217, 177),      //Color principal
                Color.FromArgb(231,  99,  59),      //Color secundario
                Color.FromArgb(222, 222, 222),      //Color inicial del fondo
                Color.FromArgb(229, 229, 229),      //Color de muestra de la plantilla
                353
            )
        };

        /// <summary>
        /// Index 0 is null so that positions 1 to 9 can be used directly as indices. They run row
        /// by row, from top-left to bottom-right: row = (i - 1) / 3 and column = (i - 1) % 3. For
        /// example, 6 gives row 1, column 2, which is the middle-right tooltip.
        /// </summary>
        private static readonly string[] _tooltipsPosicion =
        {
            null, Cadenas.Emblemas_PosTopIzq, Cadenas.Emblemas_PosTopCen, Cadenas.Emblemas_PosTopDer
            , Cadenas.Emblemas_PosMidIzq, Cadenas.Emblemas_PosCentro, Cadenas.Emblemas_PosMidDer
            , Cadenas.Emblemas_PosBotIzq, Cadenas.Emblemas_PosBotCen, Cadenas.Emblemas_PosBotDer
        };

        /// <summary>
        /// Must stay the same length and order as _tooltipsPosicion, since the same position index
        /// picks both the tooltip and the arrow. For example, 5 gives the centre dot and 9 gives
        /// "↘".
        /// </summary>
        private static readonly string[] _simbolosPosicion =
        {
                null, "↖", "↑", "↗", "←", "●", "→", "↙", "↓", "↘"
        };

        /// <summary>
        /// The Temas entries are positional, so the parameter order is part of their meaning.
        /// Adding or reordering a parameter before Giro, Paleta or Plantilla would silently shift
        /// the trailing numbers already passed by some themes. Omitted arguments default to a light
        /// menu, Giro 0, Paleta 0 and Plantilla 1.
        /// </summary>
        private record TemaColor(
          Color Principal,
          Color Secundario,
          Color Fondo,
          Color FondoMuestra,
          int Angulo,
          bool MenuOscuro = false,
          int Giro = 0,
          int Paleta = 0,
          int Plantilla = 1
        );

        /// <summary>
        /// This is a struct holding only Bitmap references, so copying it copies the references and
        /// not the images. Every copy shares the same five bitmaps, and disposing them through one
        /// copy leaves the others pointing at disposed images. ObtenerRecursos hands out clones, which
        /// their receiver disposes.
        /// </summary>
        private record struct RecursosEstilo(
          Bitmap Mascara1,
          Bitmap Mascara2,
          Bitmap Fondo1,
          Bitmap Fondo2,
          Bitmap Final1
        ) : IDisposable
        {
            public readonly void Dispose()
            {
                Mascara1.Dispose();
                Mascara2.Dispose();
                Fondo1.Dispose();
                Fondo2.Dispose();
                Final1.Dispose();
            }
        }
    }
}
