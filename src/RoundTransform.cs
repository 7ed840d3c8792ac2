/*
 * Picasso transformation that redraws a bitmap with rounded corners on the sides named by
 * roundType, and returns the source unchanged for "none".
 */
using Android.Graphics;
using Square.Picasso;

namespace LanviZa
{
    /// <summary>
    /// Скругление углов картинки (Picasso): roundType — "all", "top", "bottom", "left", "right" или "none"
    /// </summary>
    public class RoundTransform : Java.Lang.Object, ITransformation
    {
        private readonly float radius;
        private readonly string roundType;

        public RoundTransform(float radius, string roundType)
        {
            this.radius = radius;
            this.roundType = roundType;
        }

        /// <summary>
        /// Picasso caches transformed images by this key, so each combination of radius and sides
        /// is cached separately.
        /// </summary>
        public string Key => $"round{radius}{roundType}";

        public Bitmap Transform(Bitmap source)
        {
            // The radius is in dp and is scaled to pixels; for example, 8 at density 2.0 gives 16
            // px.
            var r = radius * Android.Content.Res.Resources.System.DisplayMetrics.Density;
            float[] radii;
            switch (roundType)
            {
                case "none": return source;
                // The eight values are x/y radius pairs for the top-left, top-right, bottom-right
                // and bottom-left corners, in that order.
                case "top": radii = new[] { r, r, r, r, 0, 0, 0, 0 }; break;
                case "bottom": radii = new[] { 0, 0, 0, 0, r, r, r, r }; break;
                case "left": radii = new[] { r, r, 0, 0, 0, 0, r, r }; break;
                case "right": radii = new[] { 0, 0, r, r, r, r, 0, 0 }; break;
                // "all" and any unknown value round every corner.
                default: radii = new[] { r, r, r, r, r, r, r, r }; break;
            }

            var result = Bitmap.CreateBitmap(source.Width, source.Height, Bitmap.Config.Argb8888);
            var paint = new Paint { AntiAlias = true };
            paint.SetShader(new BitmapShader(source, Shader.TileMode.Clamp, Shader.TileMode.Clamp));

            var path = new Path();
            path.AddRoundRect(new RectF(0, 0, source.Width, source.Height), radii, Path.Direction.Cw);
            new Canvas(result).DrawPath(path, paint);

            // The source is recycled only when a new bitmap is returned, as Picasso expects.
            source.Recycle();
            return result;
        }
    }
}
