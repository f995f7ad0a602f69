/*
 * Shows a set of images as a fanned stack on a canvas and rotates it with animations. Each image
 * gets an ImageView, and the views form a circular doubly linked ring that shares one
 * ImageViewManager, which tracks the front view and counts running animations. A move first
 * snapshots every view's target slot (BeforeMoving) and only then starts the animations
 * (RunMoving), so every view reads pre-move geometry. When the manager's counter falls to zero,
 * the control re-enables moves and raises ImageMovingComplete. SetImageViewsSize lays out the
 * slots whenever images are assigned or the canvas is resized.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Animation;

namespace Telmero.UI.Controls
{
    public partial class ImageAlbumControl : UserControl
    {
        /// <summary>
        /// Shared by every view of one ring. It holds the ring size and the front view, and counts
        /// registered animations so that one completion event can be raised for a whole move.
        /// </summary>
        private class ImageViewManager
        {
            int viewsCount;
            /// <summary>
            /// Goes up by one for each RegisterAnimation call and down by one for each Completed
            /// callback. The static RunMoving resets it before each move.
            /// </summary>
            int countRuningsAnimations;

            ImageView firstView;

            public ImageViewManager(int viewsCount)
            {
                this.viewsCount = viewsCount;
            }

            public int ViewsCount { get { return viewsCount; } }

            /// <summary>
            /// The view currently at position 0. The ImageView.Position setter keeps it current, so
            /// SelectedImage can read it after every move.
            /// </summary>
            public ImageView FirstView
            {
                get { return firstView; }
                internal set { firstView = value; }
            }

            public event EventHandler AnimationsCompleted;

            internal void ClearRuningsAnimations()
            {
                countRuningsAnimations = 0;
            }

            internal void RegisterAnimation(AnimationTimeline animationTimeline)
            {
                countRuningsAnimations++;
                animationTimeline.Completed += new EventHandler(OnAnimationCompleted);
            }

            private void OnAnimationCompleted(object sender, EventArgs e)
            {
                --countRuningsAnimations;
                if (countRuningsAnimations <= 0 && AnimationsCompleted !=null)
                    AnimationsCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One image slot in the ring. Position 0 is the front. NextView leads to the next lower
        /// position and PrevView to the next higher one, and both wrap around.
        /// </summary>
        private class ImageView
        {
            ImageViewManager manager;
            Image image;

            int position;
            ImageView nextView;
            ImageView prevView;

            #region MoveVariables
            /// <summary>
            /// Snapshot of the target view's position, size and canvas coordinates. It is taken
            /// before any view moves, so moves later in the same pass cannot change what other
            /// views read.
            /// </summary>
            class MoveVariables
            {
                public int NextPosition;
                public Size NextImageSize;
                public Point NextImagePosition;

                public MoveVariables(ImageView targetForMoving)
                {
                    Image image = targetForMoving.Image;
                    this.NextPosition = targetForMoving.Position;
                    this.NextImageSize = new Size(image.Width, image.Height);
                    // GetValue returns the effective value, so after an earlier move this is where
                    // the held animation left the target image.
                    this.NextImagePosition.X = (double)image.GetValue(Canvas.LeftProperty);
                    this.NextImagePosition.Y = (double)image.GetValue(Canvas.TopProperty);
                }
            }
            private MoveVariables moveVariables;
            #endregion

            /// <summary>
            /// Builds the ring and returns view 0, or returns null for a count of zero or less.
            /// Each new view points NextView back to the one before it, and the last view closes
            /// the loop with view 0. For 3 views, NextView goes 0→2, 1→0, 2→1 and PrevView goes
            /// 0→1, 1→2, 2→0. With a single view the loop is skipped and both links stay null.
            /// </summary>
            public static ImageView CreateViewsAndGetFirst(int viewsCount)
            {
                if (viewsCount <= 0)
                    return null;
                ImageViewManager manager = new ImageViewManager(viewsCount);
                ImageView first = new ImageView(manager, 0), prev = first;
                for (int i = 1; i < viewsCount; ++i)
                {
                    ImageView current = new ImageView(manager, i);
                    current.nextView = prev;
                    if (prev != null) prev.prevView = current;
                    prev = current;
                    if (i == viewsCount - 1)
                    {
                        first.nextView = current;
                        current.prevView = first;
                    }

                }
                manager.FirstView = first;
                return first;
            }

            private ImageView(ImageViewManager manager, int position)
            {
                // The manager must be assigned before Position, because setting Position to 0
                // registers this view as the manager's FirstView.
                this.manager = manager;
                this.Position = position;
                this.image = new Image();
                this.image.Stretch = Stretch.Uniform;
            }

            public ImageViewManager Manager { get { return manager; } }
            public Image Image { get { return image; } }
            public ImageView NextView { get { return nextView; } }
            public ImageView PrevView { get { return prevView; } }

            public int Position
            {
                get { return position; }
                private set
                {
                    position = value;
                    if (position == 0)
                        this.Manager.FirstView = this;
                }
            }

            /// <summary>
            /// Puts the front view on top. With 3 views, position 0 gets z-index 2 and position 2
            /// gets z-index 0.
            /// </summary>
            public int ZIndex
            {
                get { return manager.ViewsCount - Position - 1; }
            }

            #region static methods

            /// <summary>
            /// Walks the ring from any view until it gets back to the start. A null link, which
            /// happens with a single view, also ends the walk.
            /// </summary>
            public static void BeforeMoving(ImageView imageView, bool moveToForward)
            {
                for (ImageView current = imageView; current != null;)
                {
                    current.BeforeMoving(moveToForward);
                    current = current.NextView;
                    if (current == imageView)
                        break;
                }
            }

            public static void RunMoving(ImageView imageView)
            {
                // The counter is cleared before any animation is registered, so this move's
                // completion event depends only on its own registrations.
                imageView.Manager.ClearRuningsAnimations();
                for (ImageView current = imageView; current != null;)
                {
                    current.RunMoving();
                    current = current.NextView;
                    if (current == imageView)
                        break;
                }
            }
            #endregion

            /// <summary>
            /// With moveToForward, each view takes its NextView's slot, one position lower, with 0
            /// wrapping to the back. Otherwise it takes its PrevView's slot, one position higher,
            /// with the back wrapping to 0. A missing target leaves moveVariables null, so
            /// RunMoving skips this view.
            /// </summary>
            private void BeforeMoving(bool moveToForward)
            {
                ImageView target = moveToForward ? this.NextView : this.PrevView;
                if (target == null) return;
                this.moveVariables = new MoveVariables(target);
            }

            private void RunMoving()
            {
                if (moveVariables == null) return;

                Duration duration = AnimationDuration;

                DoubleAnimation width = new DoubleAnimation();
                width.Duration = duration;
                width.To = moveVariables.NextImageSize.Width;
                this.Manager.RegisterAnimation(width);

                DoubleAnimation height = new DoubleAnimation();
                height.Duration = duration;
                height.To = moveVariables.NextImageSize.Height;
                this.Manager.RegisterAnimation(width);

                DoubleAnimation left = new DoubleAnimation();
                left.Duration = duration;
                left.To = moveVariables.NextImagePosition.X;
                this.Manager.RegisterAnimation(width);

                DoubleAnimation top = new DoubleAnimation();
                top.Duration = duration;
                top.To = moveVariables.NextImagePosition.Y;
                this.Manager.RegisterAnimation(width);

                // Position and z-index change at once, before the animations run, so the new
                // stacking order shows for the whole 800 ms. Updating Position may also make this
                // view the manager's FirstView.
                this.Position = moveVariables.NextPosition;
                // Clearing the snapshot means that calling RunMoving again without a new
                // BeforeMoving does nothing for this view.
                moveVariables = null;
                this.Image.SetValue(Panel.ZIndexProperty, ZIndex);
                // No From value is set, so each animation starts from the property's current
                // effective value.
                Image.BeginAnimation(WidthProperty, width);
                Image.BeginAnimation(HeightProperty, height);
                Image.BeginAnimation(Canvas.LeftProperty, left);
                Image.BeginAnimation(Canvas.TopProperty, top);

            }

        }

        public static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(800);

        /// <summary>
        /// Any view of the ring, used as the entry point for walks. It is view 0 when the ring is
        /// built, but it stays the same object after moves, so it is not necessarily the front
        /// view.
        /// </summary>
        ImageView anyImageView;
        ICollection<ImageSource> images;

        public ImageAlbumControl()
        {
            InitializeComponent();
            imagesCanvas.SizeChanged += new SizeChangedEventHandler(imagesCanvas_SizeChanged);
        }

        public ICollection<ImageSource> Images { get { return images; } set { images = value; UpdateImageViews(); } }

        public ImageSource SelectedImage
        {
            get
            {
                if (anyImageView == null)
                    return null;
                return anyImageView.Manager.FirstView.Image.Source;
            }
        }

        /// <summary>
        /// Cleared when a move starts and set again only when the manager reports that the
        /// animations have finished, so moves cannot overlap.
        /// </summary>
        private bool enableMove = true;

        /// <summary>
        /// Returns false without moving when a move is running, when there are no views, or when
        /// there is only one. Passing false makes each view take its PrevView's slot, so the back
        /// view comes to the front. For example, with 3 views holding images 0, 1, 2 at positions
        /// 0, 1, 2, image 2 becomes selected.
        /// </summary>
        public bool MoveToNextImage()
        {
            if (!enableMove || anyImageView == null || anyImageView.Manager.ViewsCount < 2)
                return false;
            enableMove = false;
            ImageView.BeforeMoving(anyImageView, false);
            ImageView.RunMoving(anyImageView);
            return true;
        }

        /// <summary>
        /// Mirror of MoveToNextImage: each view takes its NextView's slot. With 3 views, image 1
        /// moves from position 1 to the front and image 0 goes to the back.
        /// </summary>
        public bool MoveToPrevImage()
        {
            if (!enableMove || anyImageView == null || anyImageView.Manager.ViewsCount < 2)
                return false;
            enableMove = false;
            ImageView.BeforeMoving(anyImageView, true);
            ImageView.RunMoving(anyImageView);
            return true;
        }

        public event EventHandler ImageMovingComplete;

        /// <summary>
        /// Rebuilds the whole ring whenever Images is assigned. A null or empty collection leaves
        /// the canvas empty and anyImageView null. Each new ring brings a new manager, which gets
        /// its own subscription to the completion event.
        /// </summary>
        private void UpdateImageViews()
        {
            this.imagesCanvas.Children.Clear();
            int imagesCount = this.images == null ? 0 : this.images.Count;
            if (imagesCount == 0) { this.anyImageView = null; return; }
            this.anyImageView = ImageView.CreateViewsAndGetFirst(imagesCount);
            anyImageView.Manager.AnimationsCompleted += new EventHandler(OnImageViewsAnimationsCompleted);
            SetImageViewsSize();
        }

        /// <summary>
        /// Lays out the views starting from anyImageView and following PrevView. Slot 0 is half the
        /// canvas width and the full height, placed on the right half. Each further slot is 0.8
        /// times smaller, moved left by a quarter of its new width and centered vertically. On an
        /// 800x600 canvas that gives 400x600 at (400,0), then 320x480 at (320,60), then 256x384 at
        /// (256,108). Before layout the actual size is 0, so the SizeChanged handler runs this
        /// again once real sizes exist.
        /// </summary>
        private void SetImageViewsSize()
        {
            if (this.anyImageView == null) return;
            int count = this.anyImageView.Manager.ViewsCount;
            Size imageSize = new Size(this.imagesCanvas.ActualWidth / 2, this.imagesCanvas.ActualHeight);
            Point imagePosition = new Point(this.imagesCanvas.ActualWidth / 2, 0);
            // Images are assigned in collection order, one per view. The ring was built with the
            // same count, so the enumerator and the walk advance together.
            var enumerator = this.images.GetEnumerator();
            enumerator.Reset(); enumerator.MoveNext();
            ImageView current = this.anyImageView;
            for (int i = 0; i < count; ++i)
            {
                current.Image.Width = imageSize.Width;
                current.Image.Height = imageSize.Height;
                // Keeps repeated layouts from adding the same image to the canvas twice.
                if (!this.imagesCanvas.Children.Contains(current.Image))
                    this.imagesCanvas.Children.Add(current.Image);
                current.Image.SetValue(Canvas.LeftProperty, imagePosition.X);
                current.Image.SetValue(Canvas.TopProperty, imagePosition.Y);
                current.Image.SetValue(Panel.ZIndexProperty, current.ZIndex);
                current.Image.Source = enumerator.Current;
                imageSize = CalculatePrevImageSize(imageSize);
                imagePosition.X -= imageSize.Width * 0.25;
                imagePosition.Y = (this.imagesCanvas.ActualHeight - imageSize.Height) / 2;
                current = current.PrevView;
                enumerator.MoveNext();
            }
        }

        private void OnImageViewsAnimationsCompleted(object sender, EventArgs e)
        {
            // enableMove is restored before listeners are notified, so a handler may start the
            // next move right away.
            enableMove = true;
            if (ImageMovingComplete != null)
                ImageMovingComplete(this, EventArgs.Empty);
        }

        void imagesCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetImageViewsSize();
        }

        /// <summary>
        /// Size is a struct, so the caller's value is copied and only the returned copy is scaled.
        /// </summary>
        private static Size CalculatePrevImageSize(Size imageSize)
        {
            imageSize.Width *= 0.8;
            imageSize.Height *= 0.8;
            return imageSize;
        }
    }
}
