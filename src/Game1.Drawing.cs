/*
 * Renders each frame in three camera passes into the offscreen target rt: a parallax backdrop, the
 * world shifted by the camera, and foreground silhouettes. It then composites rt onto the window
 * with a blurred bloom copy, a vignette, grain and overlay text for the current state. Every shape
 * is drawn by stretching the 1x1 white pixel or the circle, glow, triangle and crescent textures
 * that LoadContent builds, so all helpers need an open SpriteBatch Begin. Draw also eases the
 * camera, so camera motion advances once per drawn frame. ScytheAng and ScytheGeom are also called
 * from UpdatePlay, which samples the blade to build the swing trail.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Mellavo
{
    partial class Game1
    {
        // ---------------- drawing primitives ----------------
        static float Hs(float i) { float v = MathF.Sin(i * 12.9898f) * 43758.547f; return v - MathF.Floor(v); }
        /// <summary>
        /// The 1x1 pixel is scaled to w by h with its origin at the texel centre, so x,y is the
        /// rectangle's centre and rot turns it about that centre; the tint replaces the white
        /// texel.
        /// </summary>
        void Box(float x, float y, float w, float h, float rot, Color c) => sb.Draw(px, new Vector2(x, y), null, c, rot, new Vector2(.5f), new Vector2(w, h), SpriteEffects.None, 0);
        void Box(Vector2 p, float w, float h, float rot, Color c) => Box(p.X, p.Y, w, h, rot, c);
        /// <summary>
        /// The origin (0, .5) pins the middle of the pixel's left edge to the start point. The x
        /// scale is the segment length, the y scale is the thickness, and Atan2 turns it toward the
        /// end point; from (0,0) to (3,4) this gives length 5 at about 0.93 rad.
        /// </summary>
        void Ln(float x1, float y1, float x2, float y2, float th, Color c) { float dx = x2 - x1, dy = y2 - y1; sb.Draw(px, new Vector2(x1, y1), null, c, MathF.Atan2(dy, dx), new Vector2(0, .5f), new Vector2(MathF.Sqrt(dx * dx + dy * dy), th), SpriteEffects.None, 0); }
        void Ln(Vector2 a, Vector2 b, float th, Color c) => Ln(a.X, a.Y, b.X, b.Y, th, c);
        /// <summary>
        /// The circle texture is 64 px wide, so origin 32 is its centre and a scale of r/32 makes
        /// the disc radius r; r = 16 draws it at half size.
        /// </summary>
        void Circ(float x, float y, float r, Color c) => sb.Draw(circ, new Vector2(x, y), null, c, 0, new Vector2(32), r / 32, SpriteEffects.None, 0);
        void Circ(Vector2 p, float r, Color c) => Circ(p.X, p.Y, r, c);
        /// <summary>
        /// Scales the circle unevenly into an ellipse with radii rx and ry; flat ones serve as
        /// ground shadows.
        /// </summary>
        void CircS(float x, float y, float rx, float ry, Color c) => sb.Draw(circ, new Vector2(x, y), null, c, 0, new Vector2(32), new Vector2(rx / 32, ry / 32), SpriteEffects.None, 0);
        /// <summary>
        /// The glow texture is 128 px with its falloff reaching zero at the edge, so scale r/64
        /// makes the light fade out exactly at radius r.
        /// </summary>
        void Glow(float x, float y, float r, Color c) => sb.Draw(glow, new Vector2(x, y), null, c, 0, new Vector2(64), r / 64, SpriteEffects.None, 0);
        void Glow(Vector2 p, float r, Color c) => Glow(p.X, p.Y, r, c);
        void GlowS(float x, float y, float rx, float ry, Color c) => sb.Draw(glow, new Vector2(x, y), null, c, 0, new Vector2(64), new Vector2(rx / 64, ry / 64), SpriteEffects.None, 0);
        /// <summary>
        /// The triangle texture has its apex at the top centre and its full width along the bottom
        /// row, so rot 0 points up and rot π hangs it downward. The 64 px source is scaled to w by
        /// h about its centre.
        /// </summary>
        void Tri(float x, float y, float w, float h, float rot, Color c) => sb.Draw(tri, new Vector2(x, y), null, c, rot, new Vector2(32), new Vector2(w / 64, h / 64), SpriteEffects.None, 0);
        void Tri(Vector2 p, float w, float h, float rot, Color c) => Tri(p.X, p.Y, w, h, rot, c);
        /// <summary>
        /// The crescent texture is 256 px, so dividing by 128 maps rx and ry to radii. The flip
        /// mirrors the opening so that arcs face the other way when a figure faces left.
        /// </summary>
        void Cres(float x, float y, float rx, float ry, float rot, bool flip, Color c) => sb.Draw(cres, new Vector2(x, y), null, c, rot, new Vector2(128), new Vector2(rx / 128, ry / 128), flip ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
        // text with a soft coloured halo; al: 0 left, 1 centred, 2 right
        void Txt(string s, float x, float y, float size, Color c, int al = 0, Color? gl = null)
        {
            // The font is treated as 64 units tall: size 32 draws at half scale. The measured size
            // is scaled the same way so that alignment uses the size on screen.
            float k = size / 64f; Vector2 m = font.MeasureString(s) * k;
            // Right alignment puts the text's end at x and centring subtracts half the width, so x
            // is the anchor for al 1 and 2 rather than the left edge.
            float x0 = al == 2 ? x - m.X : al == 1 ? x - m.X / 2 : x;
            // Ad gives an alpha-zero colour, so the halo copies add light instead of covering what
            // lies behind them.
            Color halo = Ad(gl ?? c, .3f);
            // Seven offset copies drawn before the text build the halo; the offsets grow with
            // size/40, so at size 80 the outer copies sit 10 px from the text.
            foreach (var o in new[] { new Vector2(-2, 0), new Vector2(2, 0), new Vector2(0, -2), new Vector2(0, 2), new Vector2(-5, 0), new Vector2(5, 0), new Vector2(0, 5) })
                sb.DrawString(font, s, new Vector2(x0, y) + o * (size / 40f), halo, 0, Vector2.Zero, k, SpriteEffects.None, 0);
            // The solid pass comes last so it sits on top of its own halo.
            sb.DrawString(font, s, new Vector2(x0, y), c, 0, Vector2.Zero, k, SpriteEffects.None, 0);
        }

        // ---------------- background ----------------
        void Mnt(float par, float baseY, float amp, Color col, float f)
        {
            // Multiplying the camera by the small parallax factor makes distant ranges scroll more
            // slowly than the world.
            float off = cam * par;
            // Covers the screen in 16 px columns, with one extra column past the right edge.
            for (int x = 0; x <= W + 16; x += 16)
            {
                // Three sines with weights .5, .35 and .15, plus .6, set the ridge height, so amp
                // is multiplied by a value between -.4 and 1.6. Sampling at wx (screen x plus
                // scroll offset) makes the ridge scroll past instead of moving with the view, and
                // f stretches every frequency at once.
                float wx = x + off, top = baseY - amp * (MathF.Sin(wx * .006f * f) * .5f + MathF.Sin(wx * .0023f * f + 2) * .35f + MathF.Sin(wx * .015f * f) * .15f + .6f);
                // Each column runs from the ridge top down to H+300, well below the screen. It is
                // 17 px wide on a 16 px step, so neighbouring columns overlap by a pixel and leave
                // no seams.
                Box(x + 8, (top + H + 300) / 2, 17, H + 300 - top, 0, col);
            }
        }
        /// <summary>
        /// Stacks four tiers, each 20 units narrower and one tier height higher, with a wall box
        /// under a wider triangular roof; s scales every measure.
        /// </summary>
        void Pagoda(float x, float by, float s, Color col)
        {
            for (int i = 0; i < 4; i++)
            {
                // With s = 1 the bottom tier is 110 wide at y = by, and the top tier (i = 3) is 50
                // wide at by-138.
                float w = (110 - i * 20) * s, h = 46 * s, y = by - i * h;
                Box(x, y - h * .35f, w - 16 * s, h * .7f, 0, col);
                Tri(x, y - h * .75f, w + 56 * s, h * .55f, 0, col);
            }
            // The spire's centre is at by-201s and it is 34s tall, so it spans by-218s to by-184s
            // above the top roof.
            Box(x, by - 184 * s - 17 * s, 4 * s, 34 * s, 0, col); // spire
        }
        /// <summary>
        /// Repeats one silhouette style at spacing sp, placing each piece from its index so it
        /// stays fixed as the camera moves.
        /// </summary>
        void Layer(float par, float sp, Color col, int style, float sc, float baseY)
        {
            float off = cam * par;
            // Indexes run from one slot before the left edge to two past the right edge, so no
            // piece appears or vanishes in view. With off = 1000, sp = 270 and W = 1280 the range
            // is 2 to 10.
            int last = (int)MathF.Floor((off + W) / sp) + 2;
            for (int i = (int)MathF.Floor(off / sp) - 1; i <= last; i++)
            {
                // Hs gives a repeatable value in [0,1) from the index, offset by par so layers
                // differ. It moves x by up to a quarter of sp either way and chooses the variant,
                // so a piece has the same shape each time it comes back into view.
                float h = Hs(i * 1.7f + par * 50), x = i * sp - off + (h - .5f) * sp * .5f;
                // The theme's Style picks the set: 0 bamboo, 1 graves, anything else temples.
                if (style == 0) Bamboo(x, baseY, sc, col, h); else if (style == 1) Grave(x, baseY, sc, col, h); else Temple(x, baseY, sc, col, h);
            }
        }
        /// <summary>
        /// Draws a clump of three stalks 24sc apart that sway with time; h picks each stalk's
        /// height.
        /// </summary>
        void Bamboo(float x, float by, float sc, Color col, float h)
        {
            for (int k = 0; k < 3; k++)
            {
                // Height is 420 to 700 times sc; with sc = 1 and Hs giving .5 a stalk is 560 tall.
                // Sway depends on time and x, so neighbouring stalks are out of step.
                float sx = x + k * 24 * sc, ht = (420 + Hs(h * 10 + k) * 280) * sc, sway = MathF.Sin(t * .8f + sx * .01f) * 4 * sc;
                Box(sx + sway * .5f, by - ht / 2, 9 * sc, ht, 0, col);
                // Joints start 60sc up and repeat every 80sc. Their sway is scaled by how far up
                // they are, so the base stays put and the top moves most.
                for (float n = 60 * sc; n < ht; n += 80 * sc) Box(sx + sway * (n / ht) * .5f, by - n, 13 * sc, 4 * sc, 0, col); // nodes
                // Four leaves alternate sides, tilted ±1.25 rad, hanging from the swaying top.
                for (int l = 0; l < 4; l++) { float ly = by - ht + l * 34 * sc, sd = l % 2 == 0 ? 1 : -1; Tri(sx + sway + sd * 30 * sc, ly, 70 * sc, 12 * sc, sd * 1.25f, col); } // leaves
            }
        }
        /// <summary>
        /// h picks one of three shapes: below .34 a headstone, below .6 a cross, otherwise a bare
        /// tree. The accent glow below is drawn for all three.
        /// </summary>
        void Grave(float x, float by, float sc, Color col, float h)
        {
            if (h < .34f) { Box(x, by - 50 * sc, 42 * sc, 100 * sc, 0, col); Circ(x, by - 100 * sc, 21 * sc, col); } // headstone
            else if (h < .6f) { Box(x, by - 90 * sc, 14 * sc, 180 * sc, 0, col); Box(x, by - 130 * sc, 80 * sc, 14 * sc, 0, col); } // cross
            else // dead tree
            {
                Box(x, by - 130 * sc, 16 * sc, 260 * sc, 0, col);
                for (int i = 0; i < 5; i++)
                {
                    float sd = i % 2 == 0 ? 1 : -1;
                    // Each of the five branches alternates side and reaches further out and higher
                    // as i grows. A thinner second segment bends the tip back downward.
                    Ln(x, by - (100 + i * 36) * sc, x + sd * (60 + i * 24) * sc, by - (170 + i * 50) * sc, 6 * sc, col);
                    Ln(x + sd * (60 + i * 24) * sc, by - (170 + i * 50) * sc, x + sd * (90 + i * 24) * sc, by - (160 + i * 60) * sc, 3 * sc, col);
                }
            }
            // Alpha swings between .05 and .15. The phase includes x, so neighbouring graves do
            // not pulse together.
            Glow(x, by - 80 * sc, 55 * sc, Ad(L.ThemeData.Accent, .1f + .05f * MathF.Sin(t * 2 + x * .01f)));
        }
        void Temple(float x, float by, float sc, Color col, float h)
        {
            // Below h = .5 the piece is a pagoda with a fast flickering glow, and the method
            // returns early. Otherwise it draws a gate of two posts 140sc apart under two
            // crossbeams.
            if (h < .5f) { Pagoda(x, by, sc * 1.1f, col); Glow(x, by - 80 * sc, 120 * sc, Ad(L.ThemeData.Accent, .25f + .1f * MathF.Sin(t * 7 + x))); return; }
            Box(x - 70 * sc, by - 110 * sc, 14 * sc, 220 * sc, 0, col); Box(x + 70 * sc, by - 110 * sc, 14 * sc, 220 * sc, 0, col); // gate posts
            Box(x, by - 215 * sc, 200 * sc, 18 * sc, 0, col); Box(x, by - 180 * sc, 160 * sc, 9 * sc, 0, col);
            Glow(x, by - 60 * sc, 90 * sc, Ad(L.ThemeData.Accent, .2f));
        }
        /// <summary>
        /// Paints back to front: sky bands, stars, moon and shafts, two mountain ranges, then three
        /// silhouette layers with fog between them. Its pass shifts only vertically, so each
        /// element scrolls sideways itself with its own fraction of cam.
        /// </summary>
        void DrawBg()
        {
            var th = L.ThemeData;
            // 56 bands share 1060 px starting at y = -320, so the gradient covers -320 to 740 and
            // stays filled when the view shifts up or down.
            float band = 1060 / 56f;
            for (int i = 0; i < 56; i++) // sky gradient
            {
                // The first 60% of the bands blend top to middle and the rest middle to bottom; u
                // = .8 falls halfway between SkyMiddle and SkyBottom.
                float u = i / 55f; Color c = u < .6f ? Color.Lerp(th.SkyTop, th.SkyMiddle, u / .6f) : Color.Lerp(th.SkyMiddle, th.SkyBottom, (u - .6f) / .4f);
                float y = -320 + i * band;
                // Bands are one pixel taller than their step so no gap shows between them.
                Box(W / 2, y + band / 2, W, band + 1, 0, c);
            }
            // The 140 matches the rows of stars; the Style 2 theme has no stars.
            if (th.Style != 2) for (int i = 0; i < 140; i++)
                {
                    // Brightness varies between .3 and 1, with a per-star phase from column 3.
                    float tw = .3f + .7f * MathF.Abs(MathF.Sin(t * 1.4f + stars[i, 3]));
                    // Adding 3W before the modulo keeps x positive: the largest camera offset,
                    // GateX+400-W = 5620, shifts stars only about 112 px. Column 1 is scaled by .8
                    // to keep stars in the upper sky, and column 2 is the star's size.
                    Box((stars[i, 0] - cam * .02f + W * 3) % W, stars[i, 1] * .8f, stars[i, 2], stars[i, 2], 0, Ad(WH, tw * .8f));
                }
            // The moon drifts at 1.5% of camera speed, so it barely moves while crossing a level.
            float mx = W * .72f - cam * .015f, my = 170;
            Glow(mx, my, 640, Ad(th.Moon, .4f)); Glow(mx, my, 300, Ad(th.Moon, .45f));
            // Seven faint shafts fan out by up to ±.21 rad around the moon, each swaying slowly on
            // its own phase.
            for (int i = 0; i < 7; i++) Tri(mx + (i - 3) * 110, my + 330, 150 + i % 3 * 50, 780, (i - 3) * .07f + MathF.Sin(t * .3f + i) * .02f, Ad(th.Moon, .05f)); // light shafts
            // Three stacked discs, each offset up and left and lighter than the last, shade the
            // moon; the top one is dimmed to 60%.
            Circ(mx, my, 98, Color.Lerp(th.Moon, Color.Black, .45f));
            Circ(mx - 8, my - 8, 88, Color.Lerp(th.Moon, Color.Black, .15f));
            Circ(mx - 16, my - 16, 66, Color.Lerp(th.Moon, WH, .35f) * .6f);
            Circ(mx - 35, my - 10, 22, Color.Black * .15f); Circ(mx + 28, my + 36, 28, Color.Black * .15f); Circ(mx - 6, my + 52, 12, Color.Black * .15f); // craters
            // The parallax factors grow toward the viewer (.05, .12, .28, .5, .78), and the base
            // lines get lower, so nearer layers move faster and sit lower.
            Mnt(.05f, 430, 170, th.Far, 1);
            Mnt(.12f, 520, 130, Color.Lerp(th.Far, th.Mid, .5f), 1.8f);
            Layer(.28f, 270, Color.Lerp(th.Far, th.Mid, .7f), th.Style, .75f, 570);
            // Fog bands between the layers drift sideways on slow sine waves.
            for (int i = 0; i < 3; i++) GlowS(W / 2 + MathF.Sin(t * .15f + i * 2) * 140, 380 + i * 90, 950, 70, Ad(th.Fog, .16f));
            Layer(.5f, 340, th.Mid, th.Style, 1.05f, 595);
            for (int i = 0; i < 2; i++) GlowS(W / 2 + MathF.Cos(t * .2f + i * 3) * 160, 470 + i * 70, 1000, 60, Ad(th.Fog, .2f));
            Layer(.78f, 430, th.Near, th.Style, 1.45f, 612);
        }

        // ---------------- level pieces ----------------
        void Seg(float a, float b)
        {
            // Draws the ground from a to b, cut to the camera view plus 80 px on each side so only
            // visible ground is filled.
            var th = L.ThemeData;
            float x0 = Math.Max(a, cam - 80), x1 = Math.Min(b, cam + W + 80);
            // A span wholly outside the view leaves nothing to draw.
            if (x1 <= x0) return;
            float mid = (x0 + x1) / 2, w = x1 - x0;
            // Fourteen 10 px strips from y 608 downward darken to black in the last one; each is
            // 11 px tall so they overlap.
            for (int i = 0; i < 14; i++) Box(mid, 608 + i * 10, w, 11, 0, Color.Lerp(th.Ground, Color.Black, i / 13f));
            // A bright rim line marks the walking surface at G, with a flattened glow over it.
            Box(mid, G, w, 3, 0, Ad(th.Accent, .6f)); GlowS(mid, G, w / 2 + 10, 26, Ad(th.Accent, .25f));
            // Blades sit on multiples of 14 in world x, so they stay put while the camera scrolls.
            // Height is 8 to 34 from Hs(x), and each sways on its own phase.
            for (int x = (int)(x0 / 14) * 14; x < x1; x += 14) { float gh = 8 + Hs(x) * 26, sw = MathF.Sin(t * 1.5f + x * .05f) * .15f; Tri(x + 7, G - gh / 2 + 2, 14, gh, sw, Color.Lerp(th.Ground, Color.Black, .7f)); } // grass
            // The left end of the level (a = 0) gets no cliff edge; segments that start after a
            // gap get a black wall with five sideways teeth.
            if (a > 0) { Box(a + 3, 680, 6, 160, 0, Color.Black); for (int i = 0; i < 5; i++) Tri(a + 8, 614 + i * 28, 18, 26, 1.57f, Color.Black); } // cliff edges
            // The right edge is always drawn, at a gap and at the far end of the level alike.
            Box(b - 3, 680, 6, 160, 0, Color.Black); for (int i = 0; i < 5; i++) Tri(b - 8, 614 + i * 28, 18, 26, -1.57f, Color.Black);
        }
        void DrawGround()
        {
            // Gaps are stored as (start x, end x) and walked in list order; each ground piece runs
            // from the end of the last gap to the start of the next.
            float start = 0;
            foreach (var g in L.Gaps)
            {
                Seg(start, g.X); start = g.Y;
                // A gap's dark pit and fog are drawn only while the gap is near the view.
                if (g.Y > cam - 100 && g.X < cam + W + 100)
                {
                    float mid = (g.X + g.Y) / 2;
                    // The near-black box is centred at 930 and 700 tall, so it covers 580 to 1280,
                    // from just above the ground down past the screen.
                    Box(mid, 930, g.Y - g.X, 700, 0, new Color(2, 1, 4));
                    GlowS(mid, 660, (g.Y - g.X) * .7f, 90, Ad(L.ThemeData.Fog, .22f));
                }
            }
            // The last segment runs well past the gate, so ground reaches the end of the scrolling
            // range.
            Seg(start, L.GateX + 1200);
        }
        /// <summary>
        /// Draws each platform as a dark slab hanging below its top edge Y, with a lighter lip, an
        /// accent line and glows above and below.
        /// </summary>
        void DrawPlats()
        {
            var th = L.ThemeData;
            foreach (var pl in L.Plats)
            {
                // Skips platforms more than 100 px outside the view.
                if (pl.X > cam + W + 100 || pl.X + pl.Width < cam - 100) continue;
                float mid = pl.X + pl.Width / 2;
                Box(mid, pl.Y + 15, pl.Width, 30, 0, new Color(16, 12, 22));
                Box(mid, pl.Y + 2, pl.Width, 5, 0, new Color(42, 34, 54));
                Box(mid, pl.Y, pl.Width, 2, 0, Ad(th.Accent, .7f));
                GlowS(mid, pl.Y, pl.Width * .6f, 18, Ad(th.Accent, .25f));
                // Roots every 22 px hang below the 30 px slab; rotation π points them down, and
                // lengths of 14 to 34 come from Hs.
                for (float x = pl.X + 10; x < pl.X + pl.Width; x += 22) { float h = 14 + Hs(x) * 20; Tri(x, pl.Y + 30 + h / 2, 14, h, 3.14159f, new Color(10, 7, 14)); } // hanging roots
                // Tufts every 16 px stand on top of the slab with their bases at pl.Y.
                for (float x = pl.X + 8; x < pl.X + pl.Width; x += 16) { float h = 6 + Hs(x * 2) * 14; Tri(x, pl.Y - h / 2, 10, h, 0, new Color(6, 4, 9)); } // grass tufts
                GlowS(mid, pl.Y + 46, pl.Width * .5f, 14, Ad(th.Accent, .14f));
            }
        }
        /// <summary>
        /// Spike ranges are stored as (start x, end x) and drawn as a row of teeth with a red glow.
        /// </summary>
        void DrawSpikes()
        {
            foreach (var s in L.Spikes)
            {
                // Culls a span that starts past the right side of the view or ends before the left
                // side.
                if (s.X > cam + W + 100 || s.Y < cam - 100) continue;
                GlowS((s.X + s.Y) / 2, 592, (s.Y - s.X) / 2 + 60, 36, Ad(RD, .3f));
                // A tooth every 20 px from the start to the end of the span.
                for (float x = s.X; x < s.Y; x += 20)
                {
                    // Each tooth is 44 tall and centred at 578, so its base rests on the ground
                    // line at 600, with a red tip drawn over its point.
                    Tri(x + 10, 578, 18, 44, 0, new Color(24, 20, 30)); Glow(x + 10, 558, 14, Ad(RD, .6f)); Tri(x + 10, 564, 6, 14, 0, new Color(150, 20, 30));
                }
            }
        }
        /// <summary>
        /// Draws a stone lantern at each checkpoint x; the index also selects that checkpoint's lit
        /// flag.
        /// </summary>
        void DrawChecks()
        {
            for (int i = 0; i < L.Checks.Count; i++)
            {
                float x = L.Checks[i];
                // Culls lanterns more than 200 px outside the view.
                if (x < cam - 200 || x > cam + W + 200) continue;
                Color ac = L.ThemeData.Accent;
                Box(x, 586, 56, 28, 0, new Color(24, 20, 30)); Box(x, 548, 22, 60, 0, new Color(30, 26, 38)); // stone lantern
                Box(x, 508, 40, 36, 0, new Color(20, 16, 26)); Tri(x, 478, 58, 24, 0, new Color(16, 12, 20));
                // Lit lanterns show a pulsing glow, a bright core and rising embers; unlit ones
                // show a dull box.
                if (lit[i])
                {
                    float pulse = 1 + .15f * MathF.Sin(t * 9 + x);
                    Glow(x, 508, 230 * pulse, Ad(ac, .5f)); Glow(x, 508, 80, Ad(WH, .6f)); Box(x, 508, 20, 22, 0, Ad(ac, .95f));
                    // Each ember climbs at 45 px/s and wraps every 170 px, and six of them are
                    // spaced 28 px apart in the cycle. Alpha fades with height: at 85 px up an
                    // ember is half bright.
                    for (int k = 0; k < 6; k++) { float up = (t * 45 + k * 28) % 170; Glow(x + MathF.Sin(t * 2 + k * 1.7f) * 22, 490 - up, 9, Ad(ac, 1 - up / 170)); }
                }
                else Box(x, 508, 18, 20, 0, new Color(40, 36, 52));
            }
        }
        void DrawGate()
        {
            // The gate sits at GateX and is drawn only within 300 px of the view.
            float x = L.GateX;
            if (x < cam - 300 || x > cam + W + 300) return;
            Color ac = L.ThemeData.Accent, wood = new Color(18, 14, 24);
            // bossDead decides the look: an open swirling portal, or a dark red sealed panel.
            if (bossDead) // open portal
            {
                GlowS(x, 410, 150, 230, Ad(ac, .8f)); GlowS(x, 410, 70, 160, Ad(WH, .7f));
                // Four crescents grow larger and spin at 2, 3, 4 and 5 rad/s, forming a vortex.
                for (int i = 0; i < 4; i++) Cres(x, 410, 70 + i * 22, 140 + i * 28, t * (2 + i) + i, false, Ad(ac, .5f));
                // Ten sparks rise from the ground at 70 px/s and wrap after 380 px.
                for (int i = 0; i < 10; i++) { float up = (t * 70 + i * 40) % 380; Glow(x + MathF.Sin(t * 2 + i) * 60, G - up, 12, Ad(WH, .8f)); }
            }
            else // sealed
            {
                Box(x, 410, 176, 380, 0, new Color(24, 0, 10) * .8f);
                GlowS(x, 410, 120, 220, Ad(RD, .35f + .1f * MathF.Sin(t * 3)));
                // A red cross spans the sealed opening from y 220 down to the ground.
                Ln(x - 88, 220, x + 88, G, 5, Ad(RD, .6f)); Ln(x + 88, 220, x - 88, G, 5, Ad(RD, .6f));
            }
            // The posts and beams are drawn after the interior so the frame overlaps it in both
            // states.
            Box(x - 110, 410, 38, 380, 0, wood); Box(x + 110, 410, 38, 380, 0, wood);
            Box(x, 215, 300, 26, 0, wood); Box(x, 255, 240, 12, 0, wood); Tri(x, 188, 330, 36, 0, wood);
            Box(x - 110, 410, 3, 380, 0, Ad(ac, .5f)); Box(x + 110, 410, 3, 380, 0, Ad(ac, .5f));
            Glow(x, 215, 160, Ad(ac, bossDead ? .5f : .2f));
        }
        void DrawSouls()
        {
            // Skips souls already collected and those outside the view plus 80 px.
            foreach (var s in L.Souls)
            {
                if (s.Got || s.X < cam - 80 || s.X > cam + W + 80) continue;
                // Each soul bobs 8 px on a phase taken from its own x.
                float y = s.Y + MathF.Sin(t * 3 + s.X) * 8;
                Glow(s.X, y, 60, Ad(VI, .8f)); Circ(s.X, y, 7, new Color(240, 220, 255));
                Tri(s.X - 5, y + 14, 8, 22, 3.14159f + MathF.Sin(t * 4) * .3f, Ad(VI, .5f));
            }
        }

        /// <summary>
        /// Smoothstep: 0 maps to 0, .5 to .5 and 1 to 1, with zero slope at both ends for an ease
        /// in and out.
        /// </summary>
        static float Ease(float p) => p * p * (3 - 2 * p);
        // Shared scythe pose for every reaper figure: one source of truth for the attack motion.
        static float ScytheAng(float at, int cb, bool chg, bool air, bool run, float tt)
        {
            // A non-negative at is the attack's progress from 0 to 1; a negative value selects one
            // of the idle poses below.
            if (at >= 0)
            {
                // For the first 22% of the swing v pulls back to -.18 as a wind-up, then eases to
                // 1. At u = .61, (u-.22)/.78 = .5, Ease gives .5, and v = .41.
                float u = Cl(at, 0, 1), v = u < .22f ? -.18f * (u / .22f) : -.18f + 1.18f * Ease((u - .22f) / .78f);
                // Each combo step maps v to its own arc: step 0 goes from -2.5 to 1.0 rad, step 1
                // swings back from 1.3 to -2.7, and step 2 sweeps widest, from -3.5 to 2.4. At v =
                // .41, step 0 gives about -1.07.
                return cb == 0 ? -2.5f + 3.5f * v : cb == 1 ? 1.3f - 4 * v : -3.5f + 5.9f * v;
            }
            // Checked in priority order: charging raises the scythe, airborne holds it level,
            // running adds a fast wobble, and idle sways slowly.
            if (chg) return -2.7f; if (air) return -1.35f; if (run) return -.8f + MathF.Sin(tt * 15) * .07f; return -1.15f + MathF.Sin(tt * 2.5f) * .05f;
        }
        // Pole, neck bend and blade polyline in world space, for drawing and the edge sweep alike.
        Vector2[] ScytheGeom(float X, float Y, int f, float s, float ang, float atp, out Vector2 hand, out Vector2 pole0, out Vector2 pole1)
        {
            // Maps local figure units to world space: x is mirrored by the facing f, and both axes
            // are scaled by s.
            Vector2 Lc(float lx, float ly) => new Vector2(X + f * s * lx, Y + s * ly);
            // During an attack the hand pushes up to 16 units forward, peaking mid-swing because
            // of sin(progress·π).
            float din = atp >= 0 ? MathF.Sin(Cl(atp, 0, 1) * 3.1415927f) * 16 : 0, ca = MathF.Cos(ang), sa = MathF.Sin(ang);
            float hx = 20 + din, hy = -82f + (atp >= 0 ? -4f : 0);
            hand = Lc(hx, hy);
            // The haft runs 72 units behind the hand and 104 ahead of it along ang; pole1, the far
            // end, is where the blade starts.
            pole0 = Lc(hx - ca * 72, hy - sa * 72);
            pole1 = Lc(hx + ca * 104, hy + sa * 104);
            // (px, py) is the haft's direction turned by 90°, so the blade bends sideways from the
            // haft's end.
            float toX = hx + ca * 104, toY = hy + sa * 104, px = -sa, py = ca, rr = 72f;
            var pts = new Vector2[13];
            // Thirteen points sweep tt from 0 to 2 rad. du goes out along the perpendicular and dv
            // curls back along the haft, so the blade hooks back toward the wielder. At k = 12, du
            // ≈ 65.5 and dv ≈ 91.8. Point 6 is the bend and point 12 the tip; UpdatePlay samples
            // both for the trail.
            for (int k = 0; k < 13; k++)
            {
                float tt = k / 12f * 2; // sweep angle along the curved blade
                float du = rr * MathF.Sin(tt), dv = rr * (1 - MathF.Cos(tt)) * 0.9f;
                pts[k] = Lc(toX + px * du - ca * dv, toY + py * du - sa * dv);
            }
            return pts;
        }
        // The hooded reaper with its scythe: player, clones, dash ghosts and the eclipse
        void Reaper(float X, float Y, int f, float a, float tt, float vx, bool air, float at, int cb, bool chg, Color ti, float s = 1, bool shadow = true)
        {
            // Same local-to-world mapping as ScytheGeom, so body and scythe stay aligned.
            Vector2 Lc(float lx, float ly) => new Vector2(X + f * s * lx, Y + s * ly);
            // Running means moving faster than 60 px/s while on the ground; it changes the bob,
            // the eye streaks and the scythe pose.
            bool run = Math.Abs(vx) > 60 && !air;
            // Lean comes from speed against facing and is clamped to -12..40, plus 10 in the air.
            // Moving forward at 420 px/s gives -23.1, which clamps to -12.
            float lean = Cl(-vx * f * 0.055f, -12, 40) + (air ? 10 : 0);
            float bob = run ? Math.Abs(MathF.Sin(tt * 13)) * -4 : MathF.Sin(tt * 2.2f) * -3;
            // Shadows are drawn only at full scale. FloorBelow returns 99999 over an open gap, so
            // no shadow appears there. The shadow fades with height: at 300 px above the floor it
            // keeps 20% of its strength.
            if (shadow && s == 1) { float gy = FloorBelow(X, Y); if (gy < 9999) CircS(X, gy, 36, 6, Color.Black * (0.55f * a * (1 - Cl((gy - Y) / 300, 0, 0.8f)))); }
            // The bob is added after the shadow so the shadow stays on the floor.
            Y += bob * s;
            // Multiplying a Color scales all four channels, so a fades the solid body parts too.
            var body = new Color(5, 3, 8) * a;
            Glow(Lc(0, -65), 105 * s, Ad(ti, 0.3f * a));
            // Fourteen slices from the hood (-112) to the feet (0) widen from 24 to 86 units. They
            // are shifted by lean times u², so the hem trails furthest, and each slice gets a
            // brighter rim on one side and a dimmer rim on the other.
            for (int i = 0; i < 14; i++) // wispy cloak streamed back by speed
            {
                float u = i / 13f, ly = -112 + u * 112, wd = (24 + u * 62) * (air ? 1.1f : 1);
                float lx = -4 + lean * u * u * 1.2f + MathF.Sin(tt * 3.2f + u * 5) * (1 + 5 * u);
                var col = Color.Lerp(new Color(30, 22, 46), new Color(4, 2, 7), u) * a;
                Box(Lc(lx, ly), wd * s, 9.5f * s, 0, col);
                Box(Lc(lx - wd / 2, ly), 2.2f * s, 9.5f * s, 0, Ad(ti, 0.45f * a));
                Box(Lc(lx + wd / 2, ly), 2 * s, 9.5f * s, 0, Ad(ti, 0.2f * a));
            }
            for (int i = 0; i < 10; i++) // shredded frayed tatters of the robe
            {
                // Each of the ten tatters has a fixed length of 26 to 62 from Hs(i·3.3) and waves
                // with time, bending more as the lean grows.
                float ly = -40 + i * 8.5f, len = 26 + Hs(i * 3.3f) * 36, bd = MathF.Sin(tt * 4 + i * .9f) * (5 + lean * 0.25f) + lean * 0.5f;
                Vector2 e = Lc(ly + lean * .5f, -4);
                Tri(e.X + f * bd * 0.5f * s, e.Y + len / 2 * s, 11f * s, len * s, f * (3.14159f + bd * .03f), body);
                Glow(Lc(ly + bd + lean * .5f, -4 + len), 14 * s, Ad(ti, 0.22f * a));
            }
            Circ(Lc(-2, -110), 21f * s, new Color(14, 9, 22) * a); // shadowy head and gaping hood
            Circ(Lc(5, -126), 23f * s, new Color(16, 10, 26) * a);
            Tri(Lc(-24, -114), 28f * s, 48f * s, f * -1.95f, new Color(16, 10, 26) * a);
            Glow(Lc(-8, -138), 34 * s, Ad(ti, 0.18f * a));
            Circ(Lc(11, -120), 13.5f * s, Color.Black * a);
            Circ(Lc(14, -116), 8f * s, new Color(34, 30, 44) * (a * 0.6f));
            // The eye colour is cyan when the tint is CY, as for clones, and lavender otherwise.
            var glowCol = ti == CY ? new Color(170, 255, 255) : new Color(224, 200, 255); // two blazing sockets, tinted per form
            foreach (float ex in new[] { 8f, 17f })
            {
                Vector2 eye = Lc(ex, -122);
                Circ(eye, 3 * s, glowCol * a); Glow(eye, 17 * s, Ad(ti, 1 * a));
                // Light streaks trail back from the eyes while running or attacking.
                if (run || at >= 0) Ln(eye, Lc(ex - 24 - lean * .6f, -120), 2.2f * s, Ad(ti, 0.5f * a));
            }
            float ang = ScytheAng(at, cb, chg, air, run, tt);
            var geom = ScytheGeom(X, Y, f, s, ang, at, out Vector2 hand, out Vector2 pole0, out Vector2 pole1); // haft + bent neck + wide curved blade
            Vector2 hOut = Lc(10, -100), wr = Lc(-4, -98);
            // wnrm is the unit direction along the haft, from the butt toward the blade end; the
            // lower grip sits 52 units back from the front hand along it.
            Vector2 wnrm = Vector2.Normalize(pole1 - pole0); // one hand at the neck, the other gripping further down the haft
            Vector2 grip = hand - wnrm * 52f * s;
            // Elbows sag 12 units below the midpoints between shoulder and hand, so the arms bend.
            Vector2 gut = (hOut + hand) / 2 + new Vector2(0, 12f * s);
            Vector2 elb = (wr + grip) / 2 + new Vector2(0, 12f * s);
            // The back arm and lower grip are drawn before the haft and blade, and the front arm
            // after them, so the scythe appears held between the two hands.
            Ln(wr, elb, 8 * s, body); Ln(elb, grip, 7 * s, body); // arms stay covered by the robe
            Circ(grip, 5f * s, new Color(216, 208, 190) * a);
            Ln(pole0, pole1, 5.5f * s, new Color(46, 38, 60) * a); // the haft, dark with glowing bands
            // Glowing bands sit at 22%, 44% and 66% of the haft's length.
            for (int i = 1; i <= 3; i++) { Vector2 bp = Vector2.Lerp(pole0, pole1, i * 0.22f); Circ(bp, 2.4f * s, Ad(ti, 0.8f * a)); }
            Circ(pole1, 6 * s, new Color(90, 80, 110) * a); // heavy pommel end-ball
            for (int i = 0; i < 12; i++) // the smooth black blade: thick back fading into a scythe edge
            {
                // Thickness tapers from 15.6 units next to the haft (14·1 + 1.6) to 1.6 at the
                // tip, while the colour runs from dark to pale along the edge.
                float u = i / 11f, wThick = (14f * MathF.Pow(1f - u, 0.8f) + 1.6f) * s;
                Ln(geom[i], geom[i + 1], wThick, Color.Lerp(new Color(60, 56, 78), new Color(236, 240, 255), u) * a);
                Ln(geom[i], geom[i + 1], 3.5f * s * (1f - u * 0.6f), Ad(ti, (0.5f + 0.5f * u) * a));
            }
            Glow(geom[12], 30 * s, Ad(ti, 0.9f * a)); // glowing blade tip
            // The glow at the bend doubles in size and brightens during an attack.
            Glow(geom[6], (at >= 0 ? 60 : 30) * s, Ad(ti, (at >= 0 ? .55f : .25f) * a)); // glow at the bend
            Ln(hOut, gut, 9 * s, body); Ln(gut, hand, 8 * s, body); // the arm reaching the hand at the neck
            Circ(hand, 5.5f * s, new Color(216, 208, 190) * a);
        }

        void DrawFoe(Enemy e)
        {
            // Type 1 is the samurai and type 2 the archer; other types use the kunai look. Flash
            // above zero shows the hit flash.
            int ty = e.Type, f = e.Facing; bool samurai = ty == 1, archer = ty == 2, fl = e.Flash > 0; float s = e.Scale;
            Vector2 Lc(float lx, float ly) => new Vector2(e.X + f * s * lx, e.Y + s * ly);
            // The wraith boss (Kind 1) is drawn slightly see-through.
            float al = e.Alpha * (e.Boss && e.Kind == 1 ? .88f : 1);
            Color it, ik, io;
            // it is the body colour, ik the accent and eye colour, and io the trim; bosses choose
            // by Kind, other foes by type.
            if (e.Boss) { if (e.Kind == 0) { it = new Color(66, 16, 20); ik = new Color(255, 70, 30); io = OR; } else if (e.Kind == 1) { it = new Color(14, 26, 44); ik = CY; io = new Color(160, 220, 255); } else { it = new Color(46, 12, 6); ik = new Color(255, 140, 30); io = new Color(255, 210, 90); } }
            else if (samurai) { it = new Color(42, 22, 28); ik = OR; io = new Color(255, 200, 110); }
            else if (archer) { it = new Color(28, 22, 46); ik = new Color(164, 92, 255); io = new Color(200, 160, 255); }
            else { it = new Color(14, 17, 30); ik = RD; io = new Color(110, 130, 180); }
            // Any hit turns the body white for as long as Flash stays positive.
            if (fl) it = WH;                                          // hit flash
            // fi is the body colour faded by alpha; dm is a half-darkened shade for feet, skirt
            // and other shadowed parts.
            Color fi = it * al, dm = Color.Lerp(it, Color.Black, .5f) * al;
            // An enemy more than 6 px above the ground counts as airborne and tucks its legs.
            bool hov = e.Y < G - 6;
            // The leg swing runs only while MoveSpeed is non-zero, so standing enemies keep still.
            float step = MathF.Sin(e.Walk * 12) * (e.MoveSpeed != 0 ? 1 : 0), bob = MathF.Sin(e.Phase * 2.4f) * 2;
            // The shadow is always drawn on the ground line G, even while the enemy leaps.
            CircS(e.X, G, 40 * s, 7 * s, Color.Black * (0.5f * al));
            // aura glow, stronger on hit; bosses get an extra pulsing aura
            Glow(Lc(0, -60), 90 * s, Ad(ik, (fl ? .6f : .2f) * al));
            if (e.Boss)
            {
                // Bosses get a second, larger aura whose radius pulses with time.
                Glow(Lc(0, -95), (170 + MathF.Sin(t * 3) * 18) * s * .7f, Ad(ik, 0.25f * al));
                // The Kind 2 boss trails six flames rising 90 px/s and fading over 240 px.
                if (e.Kind == 2) for (int i = 0; i < 6; i++) { float up = (t * 90 + i * 40) % 240; Glow(Lc(MathF.Sin(t * 3 + i) * 40, -up), 10 * s, Ad(ik, 1 - up / 240)); } // wraiths of flame
            }
            // legs and feet
            foreach (int sd in new[] { -1, 1 })
            {
                // el is the hip, ha the knee and wy the foot. When airborne, knees and feet take a
                // fixed tucked pose; otherwise they swing with step.
                float sw = step * sd;
                Vector2 el = Lc(sd * 6, -44), ha = hov ? Lc(sd * 10, -30) : Lc(sd * 6 + sw * 10, -24 - MathF.Abs(sw) * 4), wy = hov ? Lc(sd * 14, -8) : Lc(sd * 6 + sw * 20, -MathF.Max(0, sw) * 7);
                Ln(el, ha, 9 * s, fi); Ln(ha, wy, 8 * s, fi);
                Box(wy.X + f * 4 * s, wy.Y, 16 * s, 5 * s, 0, dm); // foot
            }
            // flowing hakama
            float hw = archer ? 38 : samurai ? 52 : 38;
            // Seven strips from y -92 to -44 narrow toward the hem (by 12 for samurai, 8 for
            // others) and darken by up to 60%.
            for (int i = 0; i < 7; i++)
            {
                float u = i / 6f;
                Vector2 p = Lc(bob * .3f, -92 + u * 48);
                Box(p, (hw - u * (samurai ? 12 : 8)) * s, 8.5f * s, 0, Color.Lerp(fi, dm, u * .6f));
                // Each strip has an accent edge on one side.
                Box(Lc(bob * .3f + (hw - u * 8) / 2, -92 + u * 48), 2 * s, 8.5f * s, 0, Ad(ik, .4f * al));
            }
            // An inverted triangle flares the skirt below the strips.
            Tri(Lc(0, -34), (hw + 4) * s, 24 * s, 3.14159f, dm);
            Box(Lc(0, -46), 34 * s, 5 * s, 0, Ad(io, .8f * al)); // obi sash
            if (samurai) // armor: chest plates and shoulder pauldrons
            {
                // Samurai get four armour lines across the chest and a shoulder plate on each
                // side.
                for (int i = 0; i < 4; i++) Box(Lc(0, -88 + i * 11), hw * s, 2.4f * s, 0, Ad(io, .5f * al));
                foreach (int sd in new[] { -1, 1 }) { Box(Lc(sd * (hw / 2 + 3), -90), 18 * s, 14 * s, 0, Color.Lerp(fi, io * al, .25f)); Box(Lc(sd * (hw / 2 + 3), -83), 18 * s, 2.5f * s, 0, Ad(io, .8f * al)); }
            }
            // Archers carry a slanted blade on the back with three small accent tips.
            if (archer) { Box(Lc(-15, -80), 9 * s, 36 * s, f * -.3f, dm); for (int i = 0; i < 3; i++) Tri(Lc(-18 - i * 2, -100), 5 * s, 12 * s, f * -.3f, Ad(io, .5f * al)); } // blade on the back
            // hair streaming back, then head, helm and eye
            for (int i = 0; i < 6; i++)
            {
                // Six hair points stream back, lifting slightly when the enemy stands still; only
                // non-samurai draw the hair lines.
                Vector2 p = Lc(-8 - i * 9 - (hov ? 4 : 0), -92 + MathF.Sin(t * 9 + i) * 5 + i * 3 + (e.MoveSpeed != 0 ? 0 : -i));
                if (!samurai) Ln(p, Lc(-8 - (i + 1) * 9, -92 + MathF.Sin(t * 9 + i + 1) * 5 + (i + 1) * 3), 4 * s, Ad(ik, .75f * al));
            }
            Circ(Lc(bob * .3f, -106), 13 * s, fi);                     // head
            // Samurai and every boss but the wraith wear the horned helm; archers get a wide hat
            // and the rest a headband.
            if (samurai || (e.Boss && e.Kind != 1)) // horned helm
            {
                Circ(Lc(0, -112), 17 * s, Color.Lerp(fi, io * al, .20f));
                Box(Lc(0, -104), 38 * s, 4 * s, 0, Ad(io, .8f * al));
                foreach (int sd in new[] { -1, 1 }) Tri(Lc(sd * 11, -130), 8 * s, 30 * s, f * sd * .5f, Ad(ik, .9f * al));
                Box(Lc(5, -98), 17 * s, 10 * s, 0, new Color(70, 10, 20) * al);
            }
            else if (archer) { Tri(Lc(0, -124), 64 * s, 28 * s, 0, Color.Lerp(fi, io * al, .20f)); }
            else Box(Lc(0, -109), 25 * s, 4 * s, 0, Ad(ik, .8f * al));
            // Bosses add a second, larger pair of horns.
            if (e.Boss) foreach (int sd in new[] { -1, 1 }) Tri(Lc(sd * 13, -138), 12 * s, 46 * s, f * sd * .45f, Ad(ik, .95f * al));
            Vector2 eye = Lc(6, -107);
            Box(eye, 12 * s, 3.5f * s, 0, ik * al); Glow(eye, 20 * s, Ad(ik, al));
            // An eye streak shows while moving or leaping (State 2).
            if (e.MoveSpeed != 0 || e.State == 2) Ln(eye, Lc(-20, -105), 2.5f * s, Ad(ik, .6f * al));
            // weapon
            Vector2 hd = Lc(8, -92), hand = Lc(16, -72);
            // Kunai pose by state: drawn back (-2 rad) during the telegraph, spinning at 22 rad/s
            // mid-leap, and held at .6 rad otherwise.
            if (ty == 0) // twin kunai
            {
                float a = e.State == 1 ? -2 : e.State == 2 ? t * 22 : .6f;
                // For facing left the angle is mirrored with π - angle on the x term only, so the
                // blades point the other way while keeping the same up and down tilt.
                for (int k = 0; k < 2; k++) { Vector2 t0 = Lc(14 + k * 3, -72 + k * 4), p = t0 + new Vector2(MathF.Cos(f > 0 ? a + k * 1.2f : 3.14159f - (a + k * 1.2f)), MathF.Sin(a + k * 1.2f)) * 44 * s; Ln(t0, p, 3.5f * s, new Color(232, 240, 255) * al); Glow(p, 22 * s, Ad(ik, (e.State == 2 ? .8f : .4f) * al)); }
                Ln(hd, hand, 8 * s, fi);
            }
            else if (samurai || e.Boss) // katana
            {
                // The katana is raised (-2.1) during the telegraph and lowered to 1.1 after a
                // strike. For normal samurai that lasts while the 0.8 s recovery timer is above
                // .35; for the wraith it covers its teleport strike (State 5). Otherwise it rests
                // at .5.
                float a = e.State == 1 ? -2.1f : (e.State == 3 && e.Timer > .35f && !e.Boss) || (e.State == 5) ? 1.1f : .5f;
                // Boss blades are 125 units long, others 100.
                Vector2 tip = hand + new Vector2(MathF.Cos(f > 0 ? a : 3.14159f - a), MathF.Sin(a)) * (e.Boss ? 125 : 100) * s;
                // The blade line starts 20% behind the hand to show a handle, with an accent line
                // along its edge.
                Ln(hd, hand, 9 * s, fi); Ln(hand - (tip - hand) * .2f, tip, 4.5f * s, new Color(228, 236, 255) * al); Ln(hand, tip, 2f * s, Ad(ik, .8f * al));
                Glow(tip, (e.State == 1 ? 40 : 24) * s, Ad(ik, (e.State == 1 ? 1 : .5f) * al));
                Box(hand, 6 * s, 14 * s, 0, Ad(io, al));                // tsuba
            }
            else // spirit bow
            {
                Vector2 hb = Lc(28, -76);
                Cres(hb.X, hb.Y, 16 * s, 40 * s, 0, f > 0, new Color(70, 50, 36) * al);
                // The bowstring is pulled back 14 units during the telegraph, bending it into two
                // segments.
                Ln(Lc(28, -114), Lc(28 - (e.State == 1 ? 14 : 0), -76), 1.6f * s, Ad(io, .7f * al)); Ln(Lc(28 - (e.State == 1 ? 14 : 0), -76), Lc(28, -38), 1.6f * s, Ad(io, .7f * al));
                Ln(hd, hand, 8 * s, fi);
                // The nocked arrow appears only while the shot is telegraphed.
                if (e.State == 1) { Vector2 head = Lc(80, -76); Ln(Lc(14, -76), head, 3 * s, new Color(220, 200, 160) * al); Glow(head, 30 * s, Ad(ik, al)); } // nocked arrow
            }
            // Every foe in its wind-up state shows a red "!" warning above its head.
            if (e.State == 1) { Glow(new Vector2(e.X, e.Y - 150 * s), 55, Ad(RD, .9f)); Txt("!", e.X - 8, e.Y - 195 * s, 46, RD); } // telegraph
            // Health bars show only for damaged, aggroed non-bosses. The fill's centre moves with
            // its width, so its left edge stays at x-24: at half health the fill spans x-24 to x.
            if (!e.Boss && e.Hp < e.MaxHp && e.Aggro) { Box(e.X, e.Y - 150 * s, 48, 5, 0, Color.Black * .55f); Box(e.X - 24 + 24 * e.Hp / e.MaxHp, e.Y - 150 * s, 48 * e.Hp / e.MaxHp, 5, 0, RD); }
        }
        void DrawProj(Proj p)
        {
            // Pillars have two phases. While SpawnTime is above zero a ground mark grows as a
            // warning; after that the eruption fades over .45 s, the same window in which
            // UpdatePlay deals damage.
            if (p.Key == "pillar")
            {
                // u rises toward 1 as SpawnTime counts down from 1.1. Ring queues a new effect
                // into fx on each frame this branch draws, so the warning gives off a stream of
                // rings.
                if (p.SpawnTime > 0) { float u = 1 - p.SpawnTime / 1.1f; CircS(p.X, G, 46, 8, Ad(OR, .4f + .5f * u)); Ring(p.X, G - 2, 50f * (1 - u * 0.3f), OR, .05f); }
                else { float u = Cl(-p.SpawnTime / 0.45f, 0, 1); GlowS(p.X, G - 150, 70 * (1 - u * 0.4f), 190, Ad(OR, 1 - u)); Box(p.X, G - 150, 50 * (1 - u), 320, 0, Ad(WH, (1 - u) * .9f)); GlowS(p.X, G, 120, 30, Ad(OR, 1 - u)); }
                return;
            }
            // The rasengan is drawn as a wide cyan glow, a white core and three crescents spinning
            // at 14 rad/s, all sized by its radius.
            if (p.Key == "ras") { float r = p.Radius; Glow(p.X, p.Y, r * 3, Ad(CY, .9f)); Glow(p.X, p.Y, r * 1.6f, Ad(WH, 1)); for (int i = 0; i < 3; i++) Cres(p.X, p.Y, r * (0.7f + i * 0.25f), r * (0.7f + i * 0.25f), t * 14 + i * 2.1f, false, Ad(WH, .8f)); return; }
            if (p.Key == "wave") { Tri(p.X, p.Y - 40, 64, 100, 0, Ad(new Color(255, 64, 32), .9f)); Glow(p.X, p.Y - 30, 100, Ad(new Color(255, 64, 32), .6f)); Tri(p.X, p.Y - 30, 28, 60, 0, Ad(WH, .6f)); return; }
            if (p.Key == "orb") { Glow(p.X, p.Y, 60, Ad(VI, .9f)); Circ(p.X, p.Y, 8, new Color(240, 220, 255)); return; }
            // The arrow's shaft is drawn 28 px behind its head, along its direction of travel.
            if (p.Key == "arrow") { float an = MathF.Atan2(p.VelocityY, p.VelocityX); Ln(p.X - MathF.Cos(an) * 28, p.Y - MathF.Sin(an) * 28, p.X, p.Y, 3, new Color(220, 200, 160)); Glow(p.X, p.Y, 34, Ad(OR, .95f)); Glow(p.X, p.Y, 14, Ad(WH, 1)); return; }
            // Any other player-owned projectile (the kunai) is drawn as a short streak along its
            // velocity.
            if (p.IsPlayerOwned) { float an = MathF.Atan2(p.VelocityY, p.VelocityX); Ln(p.X - MathF.Cos(an) * 14, p.Y - MathF.Sin(an) * 14, p.X + MathF.Cos(an) * 16, p.Y + MathF.Sin(an) * 16, 5, new Color(232, 255, 255)); Glow(p.X, p.Y, 30, Ad(CY, .9f)); }
        }
        void DrawFx()
        {
            // Dark smoke is drawn first, below trails and effects, and thins as its life runs out.
            foreach (var p in pt) { if (p.IsDark) { float u = Cl(p.Life / p.MaxLife, 0, 1); Circ(p.X, p.Y, p.Size, p.Color * (u * .55f)); } }   // low smoke under
            // Consecutive trail samples are joined into ribbons; a sample marked IsBroken begins a
            // new swing, so it is not joined to the end of the previous one.
            for (int i = 1; i < trail.Count; i++)
            {
                var b = trail[i]; if (b.IsBroken) continue;
                var a = trail[i - 1];
                // Width and brightness shrink as each sample ages from its 0.3 s life.
                float u = Cl(b.Life / 0.3f, 0, 1);
                var col = Color.Lerp(CY, VI, 0.35f);
                // The tip edge gets a wide halo and a white core; the bend line gets a fainter
                // ribbon.
                Ln(a.End, b.End, 22f * u, Ad(col, .55f * u));   // outer halo
                Ln(a.End, b.End, 8f * u, Ad(WH, .9f * u));      // bright core
                Ln(a.Start, b.Start, 12f * u, Ad(col, .3f * u));
            }
            foreach (var e in fx)
            {
                // u goes from 0 to 1 over the effect's life.
                float u = 1 - e.Life / e.MaxLife;
                // Arcs draw two crescents, tinted and white, that widen as they age. Rotation and
                // flip follow Facing, so a left-facing arc mirrors the right-facing one.
                if (e.Key == "arc") { float r = e.Radius; Cres(e.X, e.Y, r * (0.7f + 0.4f * u) * 0.95f, r * 0.95f, e.Facing * (MathF.PI + e.Angle), e.Facing < 0, Ad(e.Color, 1 - u)); Cres(e.X, e.Y, r * (0.7f + 0.4f * u) * 0.8f, r * 0.8f, e.Facing * (MathF.PI + e.Angle), e.Facing < 0, Ad(WH, (1 - u) * .8f)); }
                else if (e.Key == "ring") { float r = e.Radius * MathF.Sqrt(u), th = 10 * (1 - u) + 1; for (int i = 0; i < 40; i++) { float aa = i * 6.283f / 40; Box(e.X + MathF.Cos(aa) * r, e.Y + MathF.Sin(aa) * r, th * 2.4f, th, aa + 1.57f, Ad(e.Color, 1 - u)); } }
                else if (e.Key == "ghost") { if (e.IsFoe) Box(e.X, e.Y - 50, 28, 100, 0, Ad(e.Color, .35f * (1 - u))); else Reaper(e.X, e.Y, e.Facing, .4f * (1 - u), 0, 0, false, -1, 0, false, e.Color, 1, false); }
            }
            // Bright particles are drawn last and swell slightly as they fade.
            foreach (var p in pt) if (!p.IsDark) { float u = Cl(p.Life / p.MaxLife, 0, 1); Glow(p.X, p.Y, p.Size * (0.6f + u) * 2.4f, Ad(p.Color, u)); }
        }
        void DrawWorld()
        {
            var th = L.ThemeData;
            // Static level pieces come first, so enemies, the player and effects are drawn over
            // them.
            DrawGround(); DrawPlats(); DrawSpikes(); DrawChecks(); DrawGate(); DrawSouls();
            // amb positions are in screen space. Adding cam and camY cancels the world transform,
            // so these motes float across the screen, not the level.
            for (int i = 0; i < 120; i++)           // level ambient: motes, ash or embers
            {
                // Three out of every four are motes; every fourth is smaller and dimmer.
                bool m = i % 4 != 0;
                Glow(cam + amb[i, 0], amb[i, 1] + camY, amb[i, 4] * (m ? 3 : 2), Ad(th.Style == 0 ? new Color(200, 255, 120) : th.Style == 1 ? new Color(150, 220, 255) : new Color(255, 150, 50), m ? .7f : .4f));
            }
            // Clones fade out in their last .7 s. MoveSpeed·300 is passed as speed, so walking
            // clones pass the 60 px/s running check. AttackTime/.28 gives their swing progress.
            foreach (var k in clones) Reaper(k.X, G, k.Facing, Cl(k.Lifetime, 0, .7f), k.Time, k.MoveSpeed * 300 * k.Facing, false, k.AttackTime >= 0 ? k.AttackTime / .28f : -1, 0, false, CY, 1, true);
            foreach (var e in en) if (e.X > cam - 300 && e.X < cam + W + 300) DrawFoe(e);
            if (!P.Dead)
            {
                // Attack progress is AttackTimer over the swing's length: .42 s for the third
                // combo step, .28 s otherwise.
                float at = P.Attack > 0 ? P.AttackTimer / (P.Combo == 2 ? .42f : .28f) : -1;
                // Dashing draws the player at 35% alpha; invulnerability blinks at 15 Hz because
                // (int)(t·30) changes 30 times a second.
                float al = P.Dash > 0 ? .35f : (P.Inv > 0 && (int)(t * 30) % 2 == 0 ? .4f : 1);
                Reaper(P.X, P.Y, P.Facing, al, t, P.VelocityX, !P.Ground, at, P.Combo, (P.Charge > 0), PU, 1, true);
            }
            if (P.Charge > 0)
            {
                // The charge orb grows from 14 to 53 units as Charge rises to 1.5 and sits 50
                // units in front of the player.
                float r = 14 + P.Charge * 26, ox = P.X + P.Facing * 50, oy = P.Y - 76;
                Glow(ox, oy, r * 3, Ad(CY, .9f)); Glow(ox, oy, r * 1.6f, Ad(WH, 1));
                for (int i = 0; i < 3; i++) Cres(ox, oy, r * (0.7f + i * 0.3f), r * (0.7f + i * 0.3f), t * 16 + i * 2.1f, false, Ad(WH, .8f));  // spinning rings
            }
            foreach (var p in proj) DrawProj(p);
            DrawFx();
            // The eclipse draws a giant 3.8x reaper rising from below the floor. Its swing
            // progress reaches 1 when ult falls to about .32 of its 1.4.
            if (ult > 0) Reaper(P.X, G + 40, 1, .5f, t, 0, false, Cl((1 - ult / 1.4f) * 1.3f, 0, 1), 0, false, VI, 3.8f, false);
        }
        void DrawForeground()
        {
            // A near-black colour shared by every foreground silhouette.
            Color F = new Color(1, 0, 3);
            // Grass blades every 26 px scroll at 1.35 times camera speed, faster than the world,
            // so they seem closer than the play area.
            for (int i = (int)MathF.Floor(cam * 1.35f / 26) - 1; i < (cam * 1.35f + W) / 26 + 2; i++) { float x = i * 26 - cam * 1.35f + (Hs(i) - .5f) * 14, h = 26 + Hs(i * 3.1f) * 70, lean = MathF.Sin(t * 1.4f + i * .7f) * .22f; Tri(x, H + 8 - h / 2, 16, h, lean, F); }
            // Tall trunks about 1500 px apart scroll at 1.75, with random offsets and widths;
            // off-screen ones are skipped.
            for (int i = (int)MathF.Floor(cam * 1.75f / 1500) - 1; i < (cam * 1.75f + W) / 1500 + 2; i++) { float x = i * 1500 - cam * 1.75f + Hs(i * 9.1f) * 400, h = 90 + Hs(i * 2.2f) * 70; if (x < -200 || x > W + 200) continue; Box(x, 360, h, 760, 0, F * .97f); Ln(x, 120, x + 160, 20, 14, F); Ln(x, 220, x - 150, 150, 10, F); }
            // Vines hang from the top every 230 px at 1.25 times camera speed, each swaying with a
            // leaf at its end.
            for (int i = (int)MathF.Floor(cam * 1.25f / 230) - 1; i < (cam * 1.25f + W) / 230 + 2; i++) { float x = i * 230 - cam * 1.25f, h = 40 + Hs(i * 5.5f) * 150, sw = MathF.Sin(t * .9f + i) * 10; Ln(x, -4, x + sw * .5f, h * .5f, 3.5f, F); Ln(x + sw * .5f, h * .5f, x + sw, h, 2.5f, F); Tri(x + sw, h + 8, 8, 20, 3.14159f, F); }
            for (int i = 0; i < 3; i++) GlowS(W / 2 + MathF.Sin(t * .22f + i * 2.4f) * 200, 680 - i * 30, 900, 50, Ad(L.ThemeData.Fog, .12f));
        }
        void Bar(float x, float y, float w, float h, float v, Color c1, Color c2)
        {
            // The dark backing is 6 px larger than the bar, leaving a 3 px border.
            Box(x + w / 2, y + h / 2, w + 6, h + 6, 0, Color.Black * .65f);
            // Values are clamped to 0..1, so an overfull or negative bar stays in range.
            float vw = w * Cl(v, 0, 1);
            // The fill is cut into 24 slices blended from c1 to c2, so the whole gradient squeezes
            // into the filled part. With w = 340 and v = .5 each slice is about 7 px wide plus 1
            // px of overlap.
            for (int i = 0; i < 24; i++) { float u = i / 23f; Box(x + vw * (i + .5f) / 24, y + h / 2, vw / 24 + 1, h, 0, Color.Lerp(c1, c2, u)); }
            // A glow marks the end of the fill, and a faint line along the top adds a highlight.
            Glow(x + vw, y + h / 2, h * 3.2f, Ad(c2, .45f)); Box(x + w / 2, y + 2, w, 2, 0, Color.White * .12f);
        }
        void DrawHud()
        {
            // Health is drawn against MaxHealth; energy against a fixed 100.
            Bar(40, 36, 340, 18, P.Health / P.MaxHealth, new Color(138, 10, 34), new Color(255, 51, 85));
            Bar(40, 64, 260, 10, P.Energy / 100, new Color(42, 108, 255), CY);
            Txt("THE REAPER", 40, 4, 26, WH);
            Txt("LEVEL " + (lv + 1), W - 40, 10, 34, new Color(255, 207, 90), 2);
            Txt("SOULS " + kills, W - 40, 50, 24, VI, 2);
            // Progress is the player's x over the gate's x. The 300 px track runs from 490 to 790,
            // and the fill grows from its left end.
            float px = Cl(P.X / L.GateX, 0, 1);
            Box(W / 2, 22, 300, 4, 0, Color.White * .15f); Box(490 + 150 * px, 22, 300 * px, 4, 0, Ad(L.ThemeData.Accent, .9f)); Glow(490 + 300 * px, 22, 18, Ad(L.ThemeData.Accent, 1));
            // Each entry is key, label and energy cost; a skill is bright only when the player has
            // enough energy.
            var skill = new[] { ("J", "SLASH", 0), ("K", "KUNAI", 0), ("L", "RASENGAN", 25), ("E", "CLONES", 40), ("Q", "ECLIPSE", 100), ("SHIFT", "STEP", 0) };
            for (int i = 0; i < skill.Length; i++)
            {
                float x = 40 + i * 84; bool g = P.Energy >= skill[i].Item3; float k = g ? 1 : .35f;
                // The eclipse key turns violet when it can be used.
                Color col = skill[i].Item1 == "Q" && g ? VI : new Color(255, 255, 255, 90);
                Box(x + 37, 654, 74, 2, 0, col * k); Box(x + 37, 698, 74, 2, 0, col * k); Box(x, 676, 2, 44, 0, col * k); Box(x + 74, 676, 2, 44, 0, col * k);
                // Longer key names such as SHIFT use smaller text to fit the box.
                Txt(skill[i].Item1, x + 37, 656, skill[i].Item1.Length > 1 ? 18 : 26, g ? WH : Color.Gray, 1);
                Txt(skill[i].Item2, x + 37, 682, 14, g ? CY : Color.DimGray, 1);
            }
            // A boss's bar and name appear once it is aggroed.
            foreach (var e in en) if (e.Boss && e.Aggro) { Bar(W / 2 - 260, 96, 520, 12, e.Hp / e.MaxHp, new Color(160, 16, 32), new Color(255, 96, 48)); Txt(e.Kind == 0 ? "ONI WARLORD" : e.Kind == 1 ? "THE WRAITH LORD" : "FIRE SHOGUN", W / 2, 58, 30, OR, 1); }
            // The banner fades over its last second, since banT clamped to 0..1 scales the colour.
            if (banT > 0) Txt(banS, W / 2, 170, 54, WH * Cl(banT, 0, 1), 1, RD);
        }
        protected override void Draw(GameTime gt)
        {
            // The camera aims so the player sits near x 512, shifted 120 ahead by facing and
            // further by speed. The target is clamped to the level, then approached 8% per drawn
            // frame. At P.X = 3000, facing right and standing, the target is 2608.
            cam += (Cl(P.X - 512 + P.Facing * 120 + P.VelocityX * .12f, 0, Math.Max(0, L.GateX + 400 - W)) - cam) * .08f;
            // Vertical follow only moves upward: camY stays between -260 and 0, so at ground
            // height (P.Y = 600) it eases back to 0.
            camY += (Cl(P.Y - 440, -260, 0) - camY) * .06f;
            // A random offset scaled by shake jitters all three passes together.
            float sx = Rf(-1, 1) * shake, sy = Rf(-1, 1) * shake;
            // Everything is first drawn into rt, which was created with PreserveContents so the
            // later passes add on top.
            GraphicsDevice.SetRenderTarget(rt); GraphicsDevice.Clear(Color.Black);
            // The backdrop moves up and down at 60% of the camera's vertical offset, for depth.
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Matrix.CreateTranslation(sx, sy - camY * .6f, 0));
            DrawBg();
            sb.End();
            // The world pass translates by the full camera offset in both axes.
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Matrix.CreateTranslation(-cam + sx, -camY + sy, 0));
            DrawWorld();
            sb.End();
            // The foreground pass ignores the camera; its pieces scroll themselves with their own
            // factors.
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Matrix.CreateTranslation(sx, sy, 0));
            DrawForeground();
            sb.End();
            // During the eclipse a dark violet veil dims the scene, fading as ult drops below 1.
            if (ult > 0) { sb.Begin(); sb.Draw(px, new Rectangle(0, 0, W, H), new Color(10, 0, 25) * (.55f * Math.Min(1, ult))); sb.End(); }
            // present
            GraphicsDevice.SetRenderTarget(small);
            // rt is shrunk to a quarter on each axis; the bilinear sampling blurs it for the
            // bloom.
            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp);
            sb.Draw(rt, new Rectangle(0, 0, 320, 180), WH);
            sb.End();
            // Back to the window, cleared black for the letterbox.
            GraphicsDevice.SetRenderTarget(null); GraphicsDevice.Clear(Color.Black);
            var pp = GraphicsDevice.PresentationParameters;
            // The largest uniform scale that fits the window. A 1920x1200 window gives 1.5,
            // drawing 1920x1080 with 60 px bars above and below.
            float scl = Math.Min(pp.BackBufferWidth / (float)W, pp.BackBufferHeight / (float)H);
            var m = Matrix.CreateScale(scl) * Matrix.CreateTranslation((pp.BackBufferWidth - W * scl) / 2f, (pp.BackBufferHeight - H * scl) / 2f, 0);
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, m);
            sb.Draw(rt, new Rectangle(0, 0, W, H), WH);
            // The blurred copy is stretched back up with zero alpha, so it adds about 43% of its
            // light over the sharp image.
            sb.Draw(small, new Rectangle(0, 0, W, H), new Color(110, 110, 110, 0)); // soft bloom veil
            // A very faint accent tint is added over the whole view.
            Box(W / 2, H / 2, W, H, 0, Ad(L.ThemeData.Accent, .035f));
            // The vignette is drawn at full strength and again at half, darkening the edges more.
            sb.Draw(vig, new Rectangle(0, 0, W, H), WH);
            sb.Draw(vig, new Rectangle(0, 0, W, H), Color.White * .5f);
            // Seventy random specks each frame give a film grain.
            for (int i = 0; i < 70; i++) Box(Rf(0, W), Rf(0, H), 2, 2, 0, Color.White * Rf(.03f, .09f));
            // Below 35 health a red wash pulses at about 1.3 Hz.
            if (state == "play" && P.Health < 35) Box(W / 2, H / 2, W, H, 0, new Color(120, 0, 20) * (0.12f + 0.10f * MathF.Sin(t * 8)));
            // flash, set by hits and kills, fades a white wash from its own counter.
            if (flash > 0) Box(W / 2, H / 2, W, H, 0, WH * (flash * 0.6f));
            // A dark bar covers the top of the screen behind the HUD.
            Box(W / 2, 14, W, 28, 0, Color.Black * .85f); Box(W / 2, H - 14, W, 28, 0, Color.Black * 0);
            if (state == "play") DrawHud();
            if (state == "title")
            {
                Box(W / 2, H / 2, W, H, 0, Color.Black * .5f);
                Txt("MELLAVO", W / 2, 80, 190, new Color(225, 195, 255), 1, PU);
                Txt("THE GRIM REAPER", W / 2, 290, 44, new Color(255, 106, 128), 1, RD);
                // The prompt blinks, visible for .625 s of every 1.25 s; it names the saved level
                // when there is one.
                if ((int)(t * 1.6f) % 2 == 0) Txt(lv > 0 ? "ENTER  -  CONTINUE  (LEVEL " + (lv + 1) + ")" : "ENTER  -  START", W / 2, 370, 38, WH, 1);
                Txt("N  -  NEW GAME", W / 2, 425, 24, new Color(180, 160, 220), 1);
                Txt("A/D MOVE   W/SPACE JUMP x2   SHIFT SHADOW STEP   J SCYTHE COMBO   K KUNAI", W / 2, 600, 22, new Color(207, 192, 255), 1, PU);
                Txt("HOLD L SOUL RASENGAN   E SHADOW CLONES   Q DEATH'S ECLIPSE   F11 FULLSCREEN", W / 2, H - 82, 22, new Color(207, 192, 255), 1, PU);
            }
            if (state == "dead")
            {
                Box(W / 2, H / 2, W, H, 0, new Color(20, 0, 10) * .65f);
                Txt("YOU HAVE BEEN REAPED", W / 2, 200, 84, RD, 1);
                Txt("LEVEL " + (lv + 1) + "     SOULS " + kills, W / 2, 320, 38, WH, 1);
                if ((int)(t * 1.6f) % 2 == 0) Txt("ENTER  -  RISE AGAIN FROM THE LAST SHRINE", W / 2, 400, 32, VI, 1);
            }
            if (state == "win")
            {
                Box(W / 2, H / 2, W, H, 0, new Color(10, 0, 20) * .6f);
                Txt("LEVEL " + (lv + 1) + " COMPLETE", W / 2, 190, 86, new Color(255, 220, 120), 1, OR);
                Txt("SOULS REAPED  " + kills, W / 2, 310, 38, WH, 1);
                // The prompt appears only after one second, the same wait Update needs before
                // accepting Enter; the third level says FINISH.
                if (winT > 1 && (int)(t * 1.6f) % 2 == 0) Txt(lv >= 2 ? "ENTER  -  FINISH" : "ENTER  -  NEXT LEVEL", W / 2, 390, 34, VI, 1);
            }
            if (state == "end")
            {
                Box(W / 2, H / 2, W, H, 0, Color.Black * .85f);
                Txt("THE REAPER'S JOURNEY ENDS", W / 2, 200, 70, new Color(225, 195, 255), 1, PU);
                Txt("THANK YOU FOR PLAYING MELLAVO", W / 2, 310, 36, WH, 1);
                if ((int)(t * 1.6f) % 2 == 0) Txt("ENTER  -  RETURN TO TITLE", W / 2, 390, 30, VI, 1);
            }
            sb.End();
            base.Draw(gt);
        }
    }
}
