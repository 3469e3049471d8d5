/*
 * Shows desktop icons, top-level windows and, when loaded, pictures as textured quads inside a
 * sphere carrying the wallpaper, with a small compass that mirrors the view. InitGLContext builds
 * the Space, loads icons and windows, and starts a thread that every 200 ms posts syncWithOS to
 * the UI thread. The loaders and the sync only store bitmaps with CONST_STAT_UPDATED and set
 * visChange; glDraw then uploads them as textures named by element id. Mouse input picks elements
 * through GL selection mode, where Select redraws the scene via glDraw, and then rotates or zooms
 * the viewport or moves the picked element. Double-clicking a window element slides it forward,
 * hides it and raises the real window, and a click on empty space slides every such window back
 * into the scene.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using CsGL.OpenGL; 
using sk.allanix.sphere;
using sk.allanix.sphere.environment;

namespace sk.allanix.sphere
{
    
    public class Vis : CsGL.OpenGL.OpenGLControl
    {
        /// <summary>
        /// Edge length in pixels that picture bitmaps are resized to before upload, so each picture
        /// texture is 1024 by 1024.
        /// </summary>
        public const int CONST_TEXTURESIZE = 1024;
        /// <summary>
        /// Edge length for the wallpaper texture, which is stored under texture name 10.
        /// </summary>
        public const int CONST_BG_TEXTURESIZE = 1024;

        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private ContextMenu context;

        /// <summary>
        /// Hidden and released at the end of InitGLContext without a null check, so it must be
        /// assigned before the GL context is initialised.
        /// </summary>
        public Form introscreen = null;

        /// <summary>
        /// Holds the element list and viewport. It is created in InitGLContext, so the draw and
        /// input handlers need that step to have run.
        /// </summary>
        public Space env = null;

        /// <summary>
        /// selected is set only by a left press and is what drag, wheel-with-left-button and
        /// double-click act on. clicked is set on every press.
        /// </summary>
        protected Element selected = null;
        protected Element clicked = null;
        /// <summary>
        /// Reference cursor position. A left drag advances it after each move, but a middle drag
        /// keeps it fixed and warps the cursor back to it.
        /// </summary>
        protected int oldX = 0, oldY = 0;

        protected bool leftMouseDown = false;
        /// <summary>
        /// Loop condition of SyncThread; disableThread clears it so the loop ends after its current
        /// sleep.
        /// </summary>
        protected bool threadOn = true;

        /// <summary>
        /// True only when the wallpaper was loaded and uploaded; otherwise glDraw draws a wire
        /// sphere instead.
        /// </summary>
        protected bool wallpaperOn = false;
        public SystemClass sys;

        /// <summary>
        /// Raised when an element got a new image or the element list changed. glDraw checks it
        /// before uploading textures, and the sync callback refreshes only when it is set.
        /// </summary>
        public bool visChange = false;
        /// <summary>
        /// Window elements taken out of the scene, hidden in the sphere and raised on the desktop.
        /// switch2d3d returns all of them and then replaces the list.
        /// </summary>
        public System.Collections.ArrayList visibleWindows = new System.Collections.ArrayList();

        /// <summary>
        /// Stays null if creating the font fails; icon labels are drawn through it.
        /// </summary>
        protected GDITextureFont myFont = null;


        public Vis()
        {

            // Must exist before InitGLContext, which reads desktop icons and window handles
            // through it.
            this.sys = new SystemClass();
            this.KeyDown +=new KeyEventHandler(Vis_OnKeyDown);
            this.MouseDown +=new MouseEventHandler(Vis_MouseDown);
            this.MouseUp +=new MouseEventHandler(Vis_MouseUp);
            this.MouseMove +=new MouseEventHandler(Vis_MouseMove);
            this.MouseWheel +=new MouseEventHandler(Vis_MouseWheel);
            this.GotFocus +=new EventHandler(Vis_GotFocus);
            this.DoubleClick +=new EventHandler(Vis_MouseDblClick);
            
            this.context = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            // Initialize context
            // 
            this.context.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.menuItem1,
                                                                                    this.menuItem2});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Add shortcut";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "Exit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);

            this.threadOn = true;


            System.Console.WriteLine("OK...");
        }

        /// <summary>
        /// Initializes OpenGL
        /// </summary>
        protected override void InitGLContext()
        {
            System.Console.WriteLine("Initializing OpenGL...");

            OpenGL.glClearDepth(1.0);				// Depth Buffer Setup
            OpenGL.glClearColor(0f, 0f, 0f, 0f);	// Black Background
            OpenGL.glEnable(OpenGL.GL_DEPTH_TEST);	// Enables Depth Testing
            OpenGL.glDepthFunc(OpenGL.GL_LEQUAL);	// The Type Of Depth Testing To Do
            OpenGL.glHint(OpenGL.GL_PERSPECTIVE_CORRECTION_HINT,OpenGL.GL_NICEST);

            // Texturing stays on for all drawing, so untextured parts bind texture 0 instead of
            // disabling it.
            OpenGL.glEnable(OpenGL.GL_TEXTURE_2D);

            OpenGL.glInitNames();


            try
            {
                // On failure the error is printed and shown, and loading goes on with myFont left
                // null.
                this.myFont = new GDITextureFont(new Font("Arial",24,FontStyle.Bold));
            }
            catch (System.Exception e)
            {
               System.Console.WriteLine(e.ToString());
               MessageBox.Show(e.ToString());
            }


            try
            {
                // Any failure while reading, resizing or uploading the wallpaper falls to the
                // catch and leaves wallpaperOn false.
                string wallpaperPath = SystemClass.getWallPaper();

                Bitmap bg = new Bitmap(wallpaperPath);
                Image resized = SystemClass.ResizeImage(bg, CONST_BG_TEXTURESIZE, CONST_BG_TEXTURESIZE);
                // Copies into a fresh Bitmap so the resized Image can be disposed and setTexture
                // receives a Bitmap.
                bg = new Bitmap(resized);
                resized.Dispose();
                setTexture(bg, 10);
                bg.Dispose();
                this.wallpaperOn = true;
            }
            catch
            {
                this.wallpaperOn = false;
            }

            System.Console.WriteLine("OK...");
            System.Console.WriteLine("Initializing environment...");

            // env must exist before the thread starts, because the sync that SyncThread hands on
            // reads it at once.
            this.env = new Space();
            // Icons and windows are both added to the space before alignIcons and cascadeWindows
            // run on it.
            this.getIcons();
            // Passing true places the windows found now in the scene at depth 5 with captured
            // images, instead of starting them hidden.
            this.syncWithOS(true);
            this.env.alignIcons();
            this.env.cascadeWindows();

            System.Console.WriteLine("OK...");
            System.Console.WriteLine("Running threads...");

            new System.Threading.Thread(new System.Threading.ThreadStart(this.SyncThread)).Start();
            System.Console.WriteLine("OK...");
            System.Console.WriteLine("");

            System.Console.WriteLine("------------------");
            System.Console.WriteLine("Sphere started...");
            System.Console.WriteLine("");

            this.introscreen.Hide();
            this.introscreen=null;
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            System.Drawing.Size size = this.Size;
            OpenGL.glMatrixMode(OpenGL.GL_PROJECTION);
            OpenGL.glLoadIdentity();
            // Aspect is width over height, so 800 by 600 gives 1.333. Geometry beyond 100 units is
            // clipped. A height of 0 makes the double division yield infinity, or NaN when width
            // is also 0, rather than throwing.
            GLU.gluPerspective(45.0, (double)(size.Width) / (double) size.Height, 0.1, 100.0);
            OpenGL.glMatrixMode(OpenGL.GL_MODELVIEW);
            OpenGL.glLoadIdentity();
        }

        /// <summary>
        /// Runs for normal frames and also from Select in selection mode, so its name pushes decide
        /// what a click hits, and pending textures may be uploaded during a pick.
        /// </summary>
        public override void glDraw()
        {
            // find elements that need to updated...
            if (this.visChange)
            {
                foreach (Element e in env.elements)
                {
                    if ( e.status == Element.CONST_STAT_UPDATED )
                    {
                        // Texture uploads happen only here, while the scene is drawn. syncWithOS
                        // only stores the image and raises visChange. The bitmap is disposed once
                        // it has been copied into GL.
                        Vis.setTexture(e.image, e.id);
                        e.status = Element.CONST_STAT_NORMAL;
                        e.image.Dispose();
                    }
                }
                this.visChange = false;
            }

            OpenGL.glClear(OpenGL.GL_COLOR_BUFFER_BIT|OpenGL.GL_DEPTH_BUFFER_BIT); //Clear The Screen And The Depth Buffer
            // Texture 0 leaves the compass untextured.
            OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, 0);

            // ************
            // Draw compass
            // ************
            OpenGL.glPushName(1);
            OpenGL.glPushMatrix ();
             OpenGL.glLoadIdentity ();
             // Identity first, so the compass sits in the lower right, one unit in front of the
             // camera, whatever the scene transform is.
             OpenGL.glTranslatef (0.45f, -0.32f, -1.0f);
            OpenGL.glRotatef(-25f,0,1,0);

             // Same two rotations as the scene, so the compass turns with the view.
             OpenGL.glRotatef (-env.viewport.getAngle2(), 1.0f, 0.0f, 0.0f);
             OpenGL.glRotatef (-env.viewport.getAngle1(), 0.0f, 1.0f, 0.0f);

            OpenGL.glColor3f (0.5f, 0.8f, 0.5f);
            RenderInfo ri;
            foreach (Element e in env.elements)
            {
                if(e.status != Element.CONST_STAT_HIDDEN)
                {
                    ri = e.getRenderInfo();
                    OpenGL.glBegin (OpenGL.GL_QUADS);
                    // Each corner is divided by 400, so a corner at z = 5 lands at 0.0125, inside
                    // the 0.05 wire sphere; the compass shows the layout in miniature.
                    OpenGL.glVertex3f (ri.ru.x/400, ri.ru.y/400, ri.ru.z/400);
                    OpenGL.glVertex3f (ri.lu.x/400, ri.lu.y/400, ri.lu.z/400);
                    OpenGL.glVertex3f (ri.lb.x/400, ri.lb.y/400, ri.lb.z/400);
                    OpenGL.glVertex3f (ri.rb.x/400, ri.rb.y/400, ri.rb.z/400);
                    OpenGL.glEnd ();
                }
            }

            OpenGL.glColor3f (0.5f, 0.5f, 0.5f);
            OpenGL.glRotatef (90.0f, 1.0f, 0.0f, 0.0f);
            GLUT.glutWireSphere (0.05, 10, 10);
            



            OpenGL.glPopMatrix ();
            OpenGL.glPopName();
            // Resets the modelview so the scene transform does not build on the compass transform.
            OpenGL.glLoadIdentity();


            // ************
            // Draw scene
            // ************
            OpenGL.glTranslatef(0.0f,0.0f,this.env.viewport.getDepth());

            OpenGL.glRotatef (-env.viewport.getAngle2(), 1.0f, 0.0f, 0.0f);
            OpenGL.glRotatef (-env.viewport.getAngle1(), 0.0f, 1.0f, 0.0f);

            // Name 2 marks the wallpaper sphere, so pick names 0, 1 and 2 never collide with
            // element ids from 100 up.
            OpenGL.glPushName(2);
            OpenGL.glPushMatrix ();

            OpenGL.glColor3f (1f, 1f, 1f);
            // gluSphere builds its poles along z, so this turn puts them along the vertical y
            // axis.
            OpenGL.glRotatef (90.0f, 1.0f, 0.0f, 0.0f);
            
            if (wallpaperOn)
            {
                OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, 10);
                GLUquadric quadric = GLU.gluNewQuadric();
                GLU.gluQuadricNormals(quadric, OpenGL.GL_SMOOTH);  
                // Makes gluSphere emit texture coordinates, so the wallpaper wraps around the
                // inside seen from the centre.
                GLU.gluQuadricTexture(quadric, 1);
                OpenGL.glTexGeni(OpenGL.GL_S, OpenGL.GL_TEXTURE_GEN_MODE, OpenGL.GL_SPHERE_MAP); 
                OpenGL.glTexGeni(OpenGL.GL_T, OpenGL.GL_TEXTURE_GEN_MODE, OpenGL.GL_SPHERE_MAP);                
                // Radius 50 with 20 slices and 10 stacks. The quadric is made and deleted on every
                // frame.
                GLU.gluSphere(quadric, 50, 20, 10);
                GLU.gluDeleteQuadric(quadric);
            }
            else
                GLUT.glutWireSphere(50, 50, 30);

            OpenGL.glPopMatrix ();
            OpenGL.glPopName();

            foreach (Element e in env.elements)
            {
                if(e.status != Element.CONST_STAT_HIDDEN)
                {
                    ri = e.getRenderInfo();
                    // The element id serves as both pick name and texture name, so a pick returns
                    // the id that env.getObject looks up.
                    OpenGL.glPushName((uint)e.id);
                    OpenGL.glBindTexture(OpenGL.GL_TEXTURE_2D, (uint)e.id);
                    
                    OpenGL.glBegin (OpenGL.GL_QUADS);
                    // Texture corner (0,0) goes to lb and (1,1) to ru, so the image fills the quad
                    // upright.
                    OpenGL.glTexCoord2f(1.0f,1.0f);
                    OpenGL.glVertex3f (ri.ru.x, ri.ru.y, ri.ru.z);
                    OpenGL.glTexCoord2f(0.0f,1.0f);
                    OpenGL.glVertex3f (ri.lu.x, ri.lu.y, ri.lu.z);
                    OpenGL.glTexCoord2f(0.0f,0.0f);
                    OpenGL.glVertex3f (ri.lb.x, ri.lb.y, ri.lb.z);
                    OpenGL.glTexCoord2f(1.0f,0.0f);
                    OpenGL.glVertex3f (ri.rb.x, ri.rb.y, ri.rb.z);
                    OpenGL.glEnd ();

                    if(e.type == Element.CONST_TYPEICON)
                    {

                        environment.Point p = e.getMiddle();
                        OpenGL.glPushMatrix();
                        // The label is drawn while the element's name is still pushed, so clicking
                        // the text picks the icon. A scale of 0.0013 shrinks the 24 pt glyphs to
                        // scene units.
                        OpenGL.glTranslatef(p.x-0.2f,p.y-0.15f,p.z);
                        OpenGL.glRotatef(e.getAngle1(),0,1,0);
                        OpenGL.glRotatef(e.getAngle2(),1,0,0);
                        OpenGL.glScaled(0.0013, 0.0013, 1);
                        this.myFont.DrawString(e.name);

                        OpenGL.glPopMatrix();
                    }

                    OpenGL.glPopName();
                }
            }
        }

        protected void Vis_OnKeyDown(object Sender, KeyEventArgs kea) 
        {
            if(kea.KeyCode == Keys.Escape)
            {
                // Stops the sync loop before exiting, so no more syncs are posted.
                this.disableThread();
                System.Windows.Forms.Application.Exit();
            }
            if(kea.KeyCode == Keys.Space)
            {
                // Shown without blocking, so the scene keeps running while the form is open.
                ConfigForm cf = new ConfigForm();
                cf.Visible = true;

            }
        }
        private void Vis_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) 
        {
            this.oldX = e.X;
            this.oldY = e.Y;
            // Select returns the name of the nearest hit, or 0 when nothing is under the cursor.
            this.clicked = this.env.getObject(this.Select(e.X, e.Y));
            if(e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
            {
                this.leftMouseDown = true;
                this.selected = this.clicked;
            }
            // The context menu opens only over an element.
            if(this.clicked != null && e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
            {
                this.context.Show(this, new System.Drawing.Point(e.X, e.Y));
                this.Refresh();
            }
            // A left or right press where getObject finds no element brings the lifted windows
            // back. Middle is excluded because middle drag rotates the view.
            if(this.clicked == null && !e.Button.Equals(System.Windows.Forms.MouseButtons.Middle))
            {
                this.switch2d3d();
            }

            // Raises every lifted window again after each press, since clicking the control brings
            // it to the front.
            foreach (Element el in this.visibleWindows)
            {
                SystemClass.SetForegroundWindow(new IntPtr(el.id));
            }
        }
        private void Vis_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            leftMouseDown = false;
        }
        private void Vis_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) 
        {           
            // Mono answers each warp with a MouseMove at the reference point, even when the cursor
            // is already there; that move has nothing to turn and is not warped again.
            if(e.Button.Equals(System.Windows.Forms.MouseButtons.Middle) && (e.X != this.oldX || e.Y != this.oldY))
            {
                // Moving 40 px right and 10 px up calls move(-2, 0.5).
                this.env.viewport.move((this.oldX-e.X)/20.0f, (this.oldY-e.Y)/20.0f);
                // The cursor is warped back, so every delta is measured from the same point and
                // the view can keep turning past the screen edge.
                System.Windows.Forms.Cursor.Position = this.PointToScreen(new System.Drawing.Point(this.oldX, this.oldY));
                this.Refresh();
            }

            if(e.Button.Equals(System.Windows.Forms.MouseButtons.Left) && this.selected != null )
            {
                // The reference point then advances, so each event moves the element only by the
                // latest step of the drag.
                this.selected.move((this.oldX-e.X)/20.0f, (this.oldY-e.Y)/20.0f);
                this.oldX = e.X;
                this.oldY = e.Y;
                this.Refresh();
            }
        }

        private void Vis_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) 
        {
            if(this.leftMouseDown && this.selected != null )
            {
                // One wheel notch is 120, giving 0.6 units. With the left button held the selected
                // element moves in depth; otherwise the camera moves.
                this.selected.moveZ(e.Delta / 200.0f);
                this.Refresh();
            }
            else
            {
                this.env.viewport.moveZ(e.Delta / 200.0f);
                this.Refresh();
            }
        }

        private void Vis_MouseDblClick(object sender, System.EventArgs e) 
        {
            if(this.selected != null && this.selected.type == Element.CONST_TYPEWIN)
            {
                // Saves the current depth so switch2d3d can slide the panel back to it.
                this.selected.fixeddepth = this.selected.getDepth();
                // The panel moves toward the viewer in steps of -0.9, with a refresh each step to
                // animate it. CONST_STAT_HIDDEN then removes it from both draw loops.
                while(this.selected.getDepth() > Element.CONST_MINDEPTH)
                {
                    this.selected.moveZ(-0.9f);
                    this.Refresh();
                }
                this.selected.status = Element.CONST_STAT_HIDDEN;
                this.Refresh();
                // Raises the real window and records it so a later click on empty space returns
                // it.
                SystemClass.SetForegroundWindow(new IntPtr(this.selected.id));
                this.visibleWindows.Add(this.selected);
            }

            if(this.selected != null && this.selected.type == Element.CONST_TYPEICON)
            {
                System.Diagnostics.Process prc = new System.Diagnostics.Process();
                prc.EnableRaisingEvents=false;
                // info holds the full path of the desktop file, so a shortcut is started by its
                // .lnk path.
                prc.StartInfo.FileName = this.selected.info;
                prc.Start();
            }

        }
        private void Vis_GotFocus(object sender, System.EventArgs e)
        {
        }

        public void getIcons()
        {
            System.IO.FileInfo[] f = sys.getDesktopIcons();
            for(int i=0; i<f.Length; i++)
            {
                Element e = new Element(Element.CONST_TYPEICON);
                e.status = Element.CONST_STAT_UPDATED;
                // Ids start at 100, clear of pick names 0, 1 and 2 and of wallpaper texture 10.
                e.id = i+100;
                e.info = f[i].FullName;
                // The suffix test is case-sensitive and strips four characters, so "Editor.lnk"
                // becomes "Editor" while "Notes.LNK" keeps its name.
                if(f[i].Name.Length > 3 && f[i].Name.Substring(f[i].Name.Length-3,3) == "lnk")
                    e.name = f[i].Name.Substring(0,f[i].Name.Length-4);
                else
                    e.name = f[i].Name;
                // The bitmap is kept until glDraw uploads it and disposes it.
                e.image = SystemClass.GetIcon(e.info, false, false);
                this.env.elements.Add(e);
            }
        }

        public void getPictures(string path)
        {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] f = di.GetFiles();
            for(int i=0; i<f.Length; i++)
            {
                Element e = new Element(Element.CONST_TYPEPIC);
                e.status = Element.CONST_STAT_UPDATED;
                // Ids start at 300 and count every file, so files that are not BMP leave gaps in
                // the numbering.
                e.id = i+300;
                e.info = f[i].FullName;
                // Only upper-case endings pass: "photo.BMP" is loaded and "photo.bmp" is skipped.
                if(f[i].Name.Length > 3 && f[i].Name.Substring(f[i].Name.Length-3,3) == "BMP")
                {
                    e.name = f[i].Name;
                    Bitmap image = new Bitmap(e.info);
                    Image resized = SystemClass.ResizeImage(image, CONST_TEXTURESIZE, CONST_TEXTURESIZE);
                    image = new Bitmap(resized);
                    resized.Dispose();
                    // Flipped vertically because GL texture rows start at the bottom, while bitmap
                    // rows start at the top.
                    image.RotateFlip(RotateFlipType.RotateNoneFlipY);
                    e.image = image;
                    e.width = 3f;
                    e.height = 2.5f;
                    e.moveZ(5f);
                    this.env.elements.Add(e);
                }
            }
        }

        public void syncWithOS(bool firstTime)
        {

            // get current window handles
            Element newel;
            System.Collections.ArrayList h = sys.getWindowHandles();
            foreach (IntPtr ptr in h)
            {
                // A handle already known keeps its element; only unknown handles create new ones.
                newel = this.env.getObject(ptr.ToInt32());
                if( newel == null )
                {
                    newel = new Element();
                    newel.type=Element.CONST_TYPEWIN;
                    newel.id = ptr.ToInt32();
                    // On the first pass, windows appear in the scene at depth 5. Windows found
                    // later start as CONST_STAT_HIDDEN, so they are not drawn. Their fixeddepth of 5 is
                    // where switch2d3d moves them once they are brought out.
                    if( firstTime )
                    {
                        newel.status=Element.CONST_STAT_UPDATED;
                        newel.moveZ(5f);
                        newel.image = sys.getWindow(ptr);
                    }
                    else
                    {
                        newel.fixeddepth = 5.0f;
                        newel.status = Element.CONST_STAT_HIDDEN;
                        visibleWindows.Add(newel);
                    }

                    // Raises the lifted windows again, including one just added.
                    foreach (Element fe in visibleWindows)
                    {
                        SystemClass.SetForegroundWindow(new System.IntPtr(fe.id));
                    }

                    // The size comes from sys.lastX and lastY divided by 250 and 230, so a lastX
                    // of 1000 gives width 4.
                    newel.width = sys.lastX/250;
                    newel.height = sys.lastY/230;
                    this.env.elements.Add(newel);
                    this.visChange = true;
                    Console.WriteLine(" (I) new system element registered...");
                }
            }

            // delete lost elements
            bool found;
            // Loops over a ToArray copy, because removing from an ArrayList while enumerating it
            // throws.
            foreach( Object os in this.env.elements.ToArray())
            {
                newel = (Element)os;
                // Only window elements are checked; icons and pictures always stay.
                if(newel.type == Element.CONST_TYPEWIN )
                {
                    found = false;
                    foreach (IntPtr ptr in h)
                    {

                        if( ptr.ToInt32() == newel.id )
                        {
                            found = true;
                            break;
                        }
                        
                    }
                    // A handle no longer reported means the window is gone, so it leaves both the
                    // scene and visibleWindows.
                    if( found == false)
                    {
                        this.env.elements.Remove(newel);
                        visibleWindows.Remove(newel);
                        this.visChange = true;
                        Console.WriteLine(" (I) old system element removed...");
                    }
                }
            }
        }

        private void switch2d3d()
        {
            foreach (Element e in visibleWindows)
            {
                // Recaptures the window's current contents, replacing the old bitmap, before it
                // returns to the scene.
                if (e.image != null)
                    e.image.Dispose();
                e.image = sys.getWindow(new IntPtr(e.id));
                e.width = sys.lastX/250;
                e.height = sys.lastY/225;
                e.status = Element.CONST_STAT_UPDATED;
                this.visChange = true;
                // Slides the panel away in 0.9 steps, refreshing each step, until its depth passes
                // the depth it was lifted from.
                while(e.getDepth() <= e.fixeddepth)
                {
                    e.moveZ(0.9f);
                    this.Refresh();
                }
            }
            // Replaced after the loop because a foreach may not change the list it enumerates.
            this.visibleWindows = new System.Collections.ArrayList();
        }

        private int Select(int mouse_x, int mouse_y)
        {

            // Each hit record here is five entries long, so up to 102 hits fit. On overflow
            // glRenderMode returns a negative count and no name is picked.
            uint [] buf = new uint [512];
            int hits;
            int[] viewport = new int[4];

            GL.glGetIntegerv(OpenGL.GL_VIEWPORT, viewport);
            GL.glSelectBuffer (512, buf);
            OpenGL.glRenderMode (OpenGL.GL_SELECT);

            OpenGL.glInitNames ();
            // The base name 0 means every record holds two names: count, zmin, zmax, 0, then the
            // compass, sphere or element name.
            OpenGL.glPushName (0);

            OpenGL.glMatrixMode (OpenGL.GL_PROJECTION);
            OpenGL.glPushMatrix ();
            OpenGL.glLoadIdentity ();

            // Window y grows downward and GL y upward, hence the flip. The pick region is 1 by 1
            // pixel.
            GL.gluPickMatrix (mouse_x, (viewport[3] - mouse_y), 1, 1, viewport);
            // Must match the projection in OnSizeChanged so that picking agrees with what is
            // drawn.
            GLU.gluPerspective(45.0, (float)(viewport[2]  - viewport[0]) / (float)(viewport[3] - viewport[1]), 0.1, 100.0);
            OpenGL.glMatrixMode (OpenGL.GL_MODELVIEW);
            // Draws in select mode, so nothing reaches the frame buffer and only hit records are
            // produced.
            this.glDraw ();

            OpenGL.glMatrixMode (OpenGL.GL_PROJECTION);
            OpenGL.glPopMatrix ();
            OpenGL.glMatrixMode (OpenGL.GL_MODELVIEW);

            hits = OpenGL.glRenderMode (OpenGL.GL_RENDER);
            uint name = 0;
            if (hits > 0)
            {
                // With records of zmin 900 for name 105 and zmin 400 for name 2, the loop keeps
                // the smaller depth and returns 2.
                uint min_z = buf[1];
                name = buf[4];

                for (int i = 0; i < hits; i++)
                    if (buf[i*5+1] < min_z)
                    {
                        min_z = buf[i*5+1];
                        name = buf[i*5+4];
                    }
            }
            return (int)name;
        }

        public static void setTexture(System.Drawing.Bitmap image, int place)
        {
            BitmapData imageData;
            Rectangle bmpBounds = new Rectangle(0, 0, image.Width, image.Height);
            // Format32bppArgb holds bytes in memory as blue, green, red, alpha on little-endian
            // machines, which GL_BGRA_EXT reads directly.
            imageData = image.LockBits( bmpBounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb );
            OpenGL.glBindTexture( OpenGL.GL_TEXTURE_2D, (uint)place );
            GL.glTexImage2D( OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_RGBA8, image.Width, image.Height, 0, OpenGL.GL_BGRA_EXT, OpenGL.GL_UNSIGNED_BYTE, imageData.Scan0 );
            // Linear filters without mipmaps; GL's default minification filter expects mipmaps,
            // and none are uploaded.
            GL.glTexParameteri( OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_LINEAR );
            GL.glTexParameteri( OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_LINEAR );
            image.UnlockBits( imageData );
        }

        public void disableThread()
        {
            this.threadOn = false;
        }

        private void SyncThread()
        {
            while(this.threadOn)
            {
                // The sync runs on the UI thread, which owns the control and draws from the same
                // element lists.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    this.syncWithOS(false);

                    if(this.visChange)
                        this.Refresh();
                });
                System.Threading.Thread.Sleep(200);
            }
        }

        private void menuItem1_Click(object sender, System.EventArgs e)
        {
        }

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            // The same shutdown as Escape: the sync loop stops, then the application exits.
            this.disableThread();
            System.Windows.Forms.Application.Exit();
        }
    }
}
