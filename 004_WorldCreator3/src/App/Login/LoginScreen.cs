/*
 * Builds the full-window login screen: a cover image scaled to fill the window, a top bar with a
 * logo and clickable icons that open links, and a centered form with email and password inputs, a
 * status label and a login button. The login button, the Enter key and a stored license all go
 * through SetStatus, which shows a message and starts WorldCreator.Login.Login unless a login is
 * already running, as tracked by the LoginState flag. On success the form is removed, and then
 * either a file named on the command line is loaded or a StartMenu is shown inside this screen,
 * with the scene re-enabled once the login screen is removed. On failure the returned message is
 * shown in the status label.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using Veldrid.Sdl2;

using SkiaSharp;

using App.Editing;
using StartScreen;
using StringExtensions;
using Strings2;
using WorldCreator3;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using WorldCreator3.Properties;

namespace App.Login
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class LoginScreen : Control
    {
        SKBitmap coverImage;
        SKBitmap logoImage;

        /// <summary>
        /// Scales the cover image to cover the control's bounds while keeping its aspect ratio,
        /// using the larger of the two axis scales and centering the overflow. For example, a
        /// 1000x500 rect and a 2000x2000 image give w=0.5 and h=0.25, so pixelRatio=0.5,
        /// dw=dh=1000, ox=0 and oy=250, and the image is drawn at (0,-250,1000,750).
        /// </summary>
        public void DrawCoverImage( UIRenderInfo info, Control control )
        {
            float imgratio = (float)coverImage.Width / (float)coverImage.Height;
            var rect = control.GlobalBounds.ToSkiaRect();
            
            float rectRatio = rect.Width / rect.Height;
            float rectSmallSide = Math.Max( rect.Width, rect.Height );
            
            float w = rect.Width / coverImage.Width;
            float h = rect.Height / coverImage.Height;
            float pixelRatio = Math.Max( w, h );

            float dw = coverImage.Width * pixelRatio;
            float dh = coverImage.Height * pixelRatio;
            float ox = ( dw - rect.Width ) * 0.5f;
            float oy = ( dh - rect.Height ) * 0.5f;

            using var skPaint = new SKPaint()
            {
                FilterQuality = SKFilterQuality.Medium
            };
    
            info.Canvas.DrawBitmap( coverImage, new SKRect( -ox, -oy, -ox + dw, -oy + dh ), skPaint );
        }

        [Localizable( false )]
        public LoginScreen()
        {
            // The cover image is drawn before this control renders, so it sits behind the top bar
            // and the form.
            OnBeforeRenderControl += DrawCoverImage;
            LayoutMode = LayoutMode.Fill;
            LayoutDirection = LayoutDirection.None;

            coverImage = UIContent.GetBitmap( StringLookup.Decode2( unchecked( -1053124272 + -1100315573 ) ^ 2141534323 ) );
            logoImage = UIContent.GetBitmap( StringLookup.Decode2( 185842875 << 3 ^ 1486734466 ) );

            ContentPanel = AddGet( new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Absolute,
                Padding = new Margin( 0, 0, 30, 0 ),
                AbsoluteHeight = 100,
            } );

            // Draws black at alpha 64 of 255 over the top bar's bounds after the bar renders,
            // darkening the cover image behind it.
            ContentPanel.OnAfterRenderControl += ( info, control ) =>
            {
                using var paint = new SKPaint
                {
                    Color = new SKColor( 0, 0, 0, 64 )
                };
                info.Canvas.DrawRect( control.GlobalBounds.ToSkiaRect(), paint );
            };

            var leftSideText = ContentPanel.AddGet( new Control()
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                Margin = new Margin( 20 ),
            } );

            // The logo area has no fixed width of its own; RenderLogo sets it from the bitmap each
            // time it draws.
            leftSideText.OnAfterRenderControl += RenderLogo;

            // An empty Fill control between the logo area and the social buttons that takes up the
            // space left over.
            ContentPanel.AddGet( new Control()
            {
                LayoutMode = LayoutMode.Fill,
            } );

            // Adds one clickable icon to the top bar; yOffset goes into the margin so that
            // individual icons can be nudged.
            void AddSocialButton( [Localizable( false )] string icon, [Localizable( false )] string link, float yOffset = 0 )
            {
                var svgPath = UIContent.GetIcon( icon );

                // Uses the icon's height/width ratio to shrink one side of the 30x30 box. A ratio
                // of 0.5 gives width 15 and height 30, and a ratio of 2 gives width 30 and height
                // 15.
                var ratio = svgPath.Bounds.Height / svgPath.Bounds.Width;

                var width = 30f;
                var height = 30f;

                if( ratio < 1 ) width *= ratio;
                else height /= ratio;

                var iconElement = ContentPanel.AddGet( new Control()
                {
                    StyleName = StringLookup.Decode2( 600149609 ^ -2143275378 ^ -1551524561 ),
                    VerticalAlignment = 0f,
                    LayoutMode = LayoutMode.Absolute,
                    AbsoluteWidth = width,
                    AbsoluteHeight = height,
                    Margin = new Margin( 30, yOffset, 0, 0 ),
                    IconName = icon,
                    Cursor = SDL_SystemCursor.Hand,
                } );
                // Each button captures its own link, so every icon opens the link it was added
                // with.
                iconElement.OnClick += ( c, e ) => OS.OpenLink( link );
            }

            AddSocialButton( StringLookup.Decode2( 1005576293 ^ 1005568473 ), StringLookup.Decode2( unchecked( -( -376072880 ) ) ^ 376064868 ) );
            AddSocialButton( StringLookup.Decode2( -2135080751 ^ -2135072061 ), StringLookup.Decode2( unchecked( -( -1893496533 ) ) ^ 1893487847 ), 4 );
            AddSocialButton( StringLookup.Decode2( -596020320 ^ -596028966 ), StringLookup.Decode2( 185842875 << 3 ^ 1486735218 ) );
            AddSocialButton( StringLookup.Decode2( -2036318166 ^ -2036309290 ), StringLookup.Decode2( -565756401 ^ -565764831 ) );
            AddSocialButton( StringLookup.Decode2( 2048674437 ^ 2048682241 ), StringLookup.Decode2( -989613597 ^ -989621679 ) );
            AddSocialButton( StringLookup.Decode2( unchecked( -339469274 - 1123048658 ) ^ -1462526802 ), StringLookup.Decode2( 1754985621 ^ 1754976397 ), 2 );
            AddSocialButton( StringLookup.Decode2( 1005576293 ^ 1005569025 ), StringLookup.Decode2( -947608623 >> 1 ^ -473795226 ) );
            AddSocialButton( StringLookup.Decode2( unchecked( -1652542794 + 99579805 ) ^ -1552970083 ), StringLookup.Decode2( 353905161 << 2 ^ 1415613656 ) );

            // A 400-wide vertical column centered in the screen that holds the title, the inputs,
            // the status label and the login button. It is removed as a whole after a successful
            // login.
            LoginForm = AddGet( new Control()
            {
                VerticalLayoutMode = LayoutMode.Shrink,
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 400,
                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin( 20, 35, 20, 40 ),
                Alignment = Alignment.Center,
                StyleName = StringLookup.Decode2( -387853101 << 3 ^ 1192132772 ),
            } );

            var loginTitle = LoginForm.AddGet( new Control()
            {
                Text = Strings.Property_Login,
                StyleName = StringLookup.Decode2( 1005576293 ^ 1005569541 ),
                LayoutMode = LayoutMode.Content,
                Margin = new Margin( 0, 0, 0, 35 ),
                HorizontalAlignment = 0f
            } );


            var emailPanel = LoginForm.AddGet( new Control
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Margin = new Margin( 0, 0, 0, 15 )
            } );

            EmailBox = emailPanel.AddGet( new TextInput2( StringLookup.Decode2( -( 506624799 ) ^ -506617239 ), StringLookup.Decode2( -665261343 ^ -665269177 ), StringLookup.Decode2( -837591205 + 1527287180 ^ 689687081 ), Strings.Login_Email )
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                Text = "",
                Alignment = Alignment.Center,
            } );

            var passwordPanel = LoginForm.AddGet( new Control
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Margin = new Margin( 0, 0, 0, 0 ),
            } );

            PasswordBox = passwordPanel.AddGet( new TextInput2( StringLookup.Decode2( -1562310250 ^ -1562300642 ), StringLookup.Decode2( 1273956233 ^ 1273962629 ), StringLookup.Decode2( 1756066706 ^ 1756058972 ), Strings.Login_Password )
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                Text = "",
                Alignment = Alignment.Center,
            } );

            var forgotPassword = LoginForm.AddGet( new Control()
            {
                LayoutMode = LayoutMode.Content,
                StyleName = StringLookup.Decode2( unchecked( 871583463 + 1109265106 ) ^ 1980846659 ),
                HorizontalAlignment = 1f,
                Margin = new Margin( 0, 15, 0, 0 ),
                Text = Strings.Login_ForgotPassword,
                Cursor = SDL_SystemCursor.Hand,
            } );
            // Opens a looked-up target through the shell rather than through OS.OpenLink, which
            // the social buttons use.
            forgotPassword.OnClick += (c,e) => Process.Start( new ProcessStartInfo { FileName = StringLookup.Decode2( unchecked( -( -1227004966 ) ) ^ 1227088086 ), UseShellExecute = true } );

            StatusLabel = LoginForm.AddGet( new Control
            {
                HorizontalLayoutMode = LayoutMode.Content,
                VerticalLayoutMode = LayoutMode.Content,
                StyleName = StringLookup.Decode2( unchecked( 871583463 + 1109265106 ) ^ 1980858107 ),
                Alignment = Alignment.Center,
                Margin = new Margin( 0, 7, 0, 20 ),
                Text = ""
            } );

            var loginButton = LoginForm.AddGet( new Control()
            {
                VerticalLayoutMode = LayoutMode.Absolute,
                HorizontalLayoutMode = LayoutMode.Fill,
                AbsoluteHeight = 40,
                Alignment = Alignment.Center,
                Text = Strings.Login_Login,
                StyleName = StringLookup.Decode2( -917006296 ^ -916996234 ),
                Cursor = SDL_SystemCursor.Hand
            } );

            // Arms the login flag. It has to come before the stored-license check below, because
            // that check calls SetStatus, which starts a login only while LoginState is 1.
            LoginState = 1;
            loginButton.OnClick += ( c, e ) => SetStatus( Strings.Login_Connecting );

            // Enter behaves like clicking the login button, but only on key-down, so a single
            // press starts at most one attempt.
            OnKeyInput += ( c, e ) =>
            {
                if( e.Key == SDL_Keycode.Return && e.KeyState == InputState.Down )
                    SetStatus( Strings.Login_Connecting );
            };

            var licence = WorldCreator.Login.License;
            // When a license is already stored, its credentials fill the inputs and a login starts
            // right away. Otherwise focus moves to the email box, deferred through
            // WorldCreator.DeferAction.
            if( licence is not null )
            {
                EmailBox.Text = licence.Email;
                PasswordBox.Text = licence.Password;
                SetStatus( Strings.Login_CheckingLicense );
            }
            else
            {
                WorldCreator.DeferAction( () => EmailBox.Focus() );
            }
        }
        /// <summary>
        /// Draws the logo at its native pixel size, centered vertically in the control. For
        /// example, bounds of height 60 and a 40-tall logo give an offset of 10.
        /// </summary>
        private void RenderLogo( UIRenderInfo info, Control control )
        {
            var b = control.GlobalBounds;

            float iconWidth = logoImage.Width;
            float iconHeight = logoImage.Height;

            // Sets the layout width from the logo's width on every render, so the logo area
            // matches the bitmap.
            control.AbsoluteWidth = iconWidth;
            var offset = ( b.Height - iconHeight ) / 2;
            using var paint = new SKPaint
            {
                FilterQuality = SKFilterQuality.None
            };

            info.Canvas.DrawBitmap( logoImage, ( int )b.X, ( int )( b.Y + offset ), null );
        }
        
        /// <summary>
        /// Handler for the StartMenu's OnRemoved event. When the project menu goes away, the whole
        /// login screen is removed and the scene is enabled.
        /// </summary>
        void Remove2( Control c )
        {
            Remove();
            WorldCreator.SceneEnabled = true;
        }

        /// <summary>
        /// Login gate: 1 means a new attempt may start, and 0 means one is in progress. It starts
        /// at 0 and is set to 1 at the end of the constructor.
        /// </summary>
        int LoginState = 0;
        TextInput2 PasswordBox;
        TextInput2 EmailBox;
        Control StatusLabel;
        Control ContentPanel;
        Control LoginForm;

        /// <summary>
        /// Shows loginMessage in the status label and, when no login is running, starts one with
        /// the current input text. Extra clicks or Enter presses during an attempt only refresh the
        /// label.
        /// </summary>
        void SetStatus( string loginMessage )
        {
            StatusLabel.StyleName = StringLookup.Decode2( unchecked( 1612704209 - 618271683 ) ^ 994433568 );
            StatusLabel.Text = loginMessage;

            // Atomically swaps 1 for 0. Any other original value means an attempt is already
            // running, so no second Login call is made.
            if( Interlocked.CompareExchange( ref LoginState, 0, 1 ) != 1 )
                return;

            WorldCreator.Login.Login( EmailBox.Text, PasswordBox.Text, ( s, b ) =>
            {
                // Re-arms the gate as soon as the result arrives, whether it succeeded or failed,
                // so the user can try again.
                Interlocked.Exchange( ref LoginState, 1 );

                if( b && WorldCreator.Login.LoggedIn )
                {
                    // The UI changes after a successful login are queued through
                    // WorldCreator.DeferAction rather than run inside the callback.
                    WorldCreator.DeferAction( () =>
                    {
                        LoginForm.Remove();

                        var commandLineArgs = System.Environment.GetCommandLineArgs();
                        // Element 0 of GetCommandLineArgs is the program itself, so a length above
                        // 1 means a file was passed. That file is loaded directly and the project
                        // selection is skipped.
                        if( commandLineArgs.Length > 1 )
                        {
                            Remove();
                            WorldCreator.SceneEnabled = true;
                            WorldCreator.Load( commandLineArgs[1] );
                        }
                        else
                        {
                            // The StartMenu is added as a child of this screen, so the cover image
                            // stays behind it until Remove2 runs.
                            var loginProjectSelection = AddGet( new StartMenu( false, false ) );
                            loginProjectSelection.OnRemoved += Remove2;
                        }
                        WorldCreator.UpdateTitle();
                    } );
                }
                else
                {
                    StatusLabel.StyleName = StringLookup.Decode2( unchecked( -( -376072880 ) ) ^ 376065522 );
                    // The message s from the login call goes through two replacements of looked-up
                    // strings, and the result is passed to StringHelpers.Break with 40 before it
                    // is shown.
                    StatusLabel.Text = StringHelpers.Break( s.Replace( StringLookup.Decode2( 340186202 ^ 340240652 ), StringLookup.Decode2( 738205686 ^ 738288296 ) ).Replace( StringLookup.Decode2( unchecked( -837591205 + 1527287180 ) ^ 689607041 ), StringLookup.Decode2( -1912673964 ^ -1912630214 ) ), 40 );
                }
            } );
        }
    }
}
