/*
 * A 64-pixel square texture slot bound to an AssetPath. Left click opens an image file dialog, a
 * file dropped from the operating system is taken as is, and right click clears the slot. Choosing
 * or dropping a file stores its path in the field, records its folder as the user's last texture
 * folder and writes it to the first data function with the undo flag. Files whose name ends in one
 * particular extension first go through a raw import dialog. After the control renders, the bound
 * texture's thumbnail is drawn, or a text label when there is none.
 */
using Veldrid;
using SkiaSharp;
using System.IO;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using WorldCreator3.Properties;
using WorldCreator3.UI.Editor;

namespace App.Controls.TexturePicker
{
    internal sealed class TexturePicker2 : WorldCreator3.UI.Control
    {
        /// <summary>
        /// Last path chosen here or read from the data; UpdateData sends this field, not the bound
        /// value, so it must be set before each call.
        /// </summary>
        private WorldCreator3.Settings.AssetPath assetPath;

        public TexturePicker2()
        {
            base.OnClick += new System.Action<WorldCreator3.UI.Control, WorldCreator3.UI.InputEvent>(this.HandleClick);
            this.LayoutMode = WorldCreator3.UI.LayoutMode.Absolute;
            base.AbsoluteHeight = (base.AbsoluteWidth = 64f);
            this.StyleName = Strings2.StringLookup.Decode2(1479641767 ^ 1479650275);
            base.OnAfterRenderControl += new System.Action<WorldCreator3.UI.UIRenderInfo, WorldCreator3.UI.Control>(this.RenderThumbnail);
            base.DropEnabled = true;
            base.OnDropFromOS += new System.Action<System.Numerics.Vector2, WorldCreator3.UI.Controls.DropEvent>(this.HandleFileDrop);
        }

        private void HandleFileDrop(System.Numerics.Vector2 position, DropEvent e)
        {
            // Dropped files get no raw import settings and skip the extension check made on click.
            this.assetPath = new WorldCreator3.Settings.AssetPath(e.File, false, null);
            WorldCreator3.WorldCreator.User.LastTextureFolder = System.IO.Path.GetDirectoryName(this.assetPath.Path);
            this.UpdateData(true);
            e.Use();
        }

        private void RenderThumbnail(WorldCreator3.UI.UIRenderInfo a, WorldCreator3.UI.Control b)
        {
            // The texture is looked up from the bound data rather than the field, so the thumbnail
            // shows what the data function currently holds.
            WorldCreator3.Util.UserTexture c = WorldCreator3.WorldCreator.ContentManager.GetTexture(this.GetFirstDataFunction(true)?.GetData() as WorldCreator3.Settings.AssetPath, false, false, WorldCreator3.Settings.PropertyChangedType.TextureSettingsChanged);
            c?.GetTexture();
            if (c?.Thumbnail != null)
            {
                // Save before clipping and Restore after drawing, so the rounded clip of radius 5
                // applies only to the thumbnail and not to later drawing.
                a.Canvas.Save();
                a.Canvas.ClipRoundRect(new SkiaSharp.SKRoundRect(b.GlobalBounds.ToSkiaRect(), 5f), SkiaSharp.SKClipOperation.Intersect, true);
                SkiaSharp.SKPaint t = new SkiaSharp.SKPaint();
                t.FilterQuality = SKFilterQuality.Low;
                using (SkiaSharp.SKPaint e = t)
                {
                    a.Canvas.DrawImage(c.Thumbnail, b.GlobalBounds.ToSkiaRect(), e);
                    a.Canvas.Restore();
                }
                return;
            }
            using (SkiaSharp.SKPaint e = new SkiaSharp.SKPaint())
            {
                e.Typeface = WorldCreator3.WorldCreator.UIManager.GlobalTypeFace;
                e.TextSize = 17f;
                e.TextAlign = SkiaSharp.SKTextAlign.Center;
                e.IsAntialias = true;
                e.Color = new SkiaSharp.SKColor(175, 175, 175);
                // Adding a quarter of the text size, 4.25 at size 17, lowers the baseline so the
                // label sits roughly centered vertically.
                SkiaSharp.SKPoint i = new SkiaSharp.SKPoint(b.GlobalBounds.Center.X, b.GlobalBounds.Center.Y + e.TextSize / 4f);
                // Three labels by case: no texture for the bound data, a texture that failed to
                // load, and otherwise a texture without a thumbnail.
                if (c == null)
                {
                    a.Canvas.DrawText(Strings2.StringLookup.Decode2(unchecked(-(-1819181894)) ^ 1819191844), i, e);
                    return;
                }
                if (c.FailedToLoad)
                {
                    a.Canvas.DrawText(Strings2.StringLookup.Decode2(unchecked(-249357651 + -1818279555) ^ -2067630780), i, e);
                    return;
                }
                a.Canvas.DrawText(Strings2.StringLookup.Decode2(unchecked(871583463 + 1109265106) ^ 1980854469), i, e);
            }
        }

        private void HandleClick(Control a, InputEvent b)
        {
            if (b.MouseButton == MouseButton.Left)
            {
                string filePath;
                // When OpenFile returns false the click ends with the slot unchanged.
                if (!FileDialog.OpenFile(ref WorldCreator3.WorldCreator.User.TextureFolder, out filePath, new FileDialog.Filter[]
                {
                    new FileDialog.Filter(Strings.Word_ImageFile_Noun, new string[]
                    {
                        Strings2.StringLookup.Decode2(-834672029 ^ -834680111),
                        Strings2.StringLookup.Decode2(412488381 ^ 412496509),
                        Strings2.StringLookup.Decode2(unchecked(-(-1227004966)) ^ 1227013352),
                        Strings2.StringLookup.Decode2(-665261343 ^ -665269699),
                        Strings2.StringLookup.Decode2(-232037311 ^ -232045395),
                        Strings2.StringLookup.Decode2(-1411737900 ^ -1411729874),
                        Strings2.StringLookup.Decode2(155212181 >> 4 ^ 9708689),
                        Strings2.StringLookup.Decode2(-576557189 ^ -576567563),
                        Strings2.StringLookup.Decode2(-1411737900 ^ -1411727544)
                    })
                })) return;
                if (filePath.EndsWith(Strings2.StringLookup.Decode2(1034271107 ^ 1034260521), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // The path is stored only if the raw import dialog returns Ok, and then with
                    // the user's raw import settings; any other result leaves the slot as it was.
                    WorldCreator3.WorldCreator.UIManager.Canvases[0].ShowDialog(UIDialog.CreateRawImport(filePath, new System.Action<System.ValueTuple<UIDialog.DialogResult, WorldCreator3.Settings.RawImportSettings>>((tuple) =>
                    {
                        var (dialogResult, _) = tuple;

                        if (dialogResult == UIDialog.DialogResult.Ok)
                        {
                            this.assetPath = new WorldCreator3.Settings.AssetPath(filePath, false, WorldCreator3.User.RawImportSettings);
                            WorldCreator3.WorldCreator.User.LastTextureFolder = System.IO.Path.GetDirectoryName(this.assetPath.Path);
                            this.UpdateData(true);
                        }
                    })));

                    return;
                }
                this.assetPath = new WorldCreator3.Settings.AssetPath(filePath, false, null);
                WorldCreator3.WorldCreator.User.LastTextureFolder = System.IO.Path.GetDirectoryName(this.assetPath.Path);
                this.UpdateData(true);
                return;
            }
            else if (b.MouseButton == MouseButton.Right)
            {
                // Clearing sends null to the data function and leaves the last texture folder
                // alone; buttons other than left and right do nothing.
                this.assetPath = null;
                this.UpdateData(true);
            }
        }

        public override void Release()
        {
        }

        protected override void UpdateUI()
        {
            WorldCreator3.Settings.AssetPath a = this.GetFirstDataFunction(true)?.GetData() as WorldCreator3.Settings.AssetPath;
            // A null bound value is ignored, so the field keeps its previous path after the data
            // is cleared elsewhere.
            if (a != null)
            {
                this.assetPath = a;
            }
        }

        public override void UpdateData(bool a)
        {
            // The flag passed on is the value of a, except to a delegate data function: the
            // texture set editor's setter records its own undo step.
            WorldCreator3.Settings.IUIDataInfo data = GetFirstDataFunction(true);
            data?.SetData(this.assetPath, a && data is not WorldCreator3.Settings.UIDataInfoDelegates, null);
        }
    }
}
