/*
 * Runs an OCCTProxy inside a borderless, non-top-level WinForms form that fills its container. It
 * turns building components into flat coordinate lists for the proxy and mouse and key input into
 * view operations. The show, highlight, view and display methods forward ids or settings to the
 * proxy. OnMouseDown, OnMouseMove and OnMouseUp share a drag flag, the start and last points,
 * Ctrl/Shift flags set from outside through OnKeyDown/OnKeyUp, and a mouse mode that every left
 * release resets to None. Picking and each display change raise AvaliabiltyOfOperationsChanged, so
 * a listener can query the Is…Enabled properties again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// The numeric value of a member is passed to TranslateModel as the format, so the member order
    /// matters; IMAGE falls to the default image filter in GetFilter.
    /// </summary>
    public enum ModelFormat
    {
        BREP,
        STEP,
        IGES,
        VRML,
        STL,
        IMAGE
    }

    /// <summary>
    /// A 3D view, hosted in a WindowsFormsHost, that hands its components and commands to
    /// OpenCASCADE through OCCTProxy.
    /// </summary>
    class OCCViewer : Form
    {
        /// <summary>
        /// Set by the public ZoomWindow…DynamicRotation methods and cleared at the next left-button
        /// release, so each mode lasts for one drag.
        /// </summary>
        private enum MouseMode
        {
            None,
            ZoomWindow,
            DynamicZooming,
            DynamicPanning,
            GlobalPanning,
            DynamicRotation
        }

        /// <summary>
        /// Items of the material prompt; the chosen text goes to SetMaterial unchanged.
        /// </summary>
        private static string[] m_arrMaterial = { "黄铜", "青铜", "铜", "金", "银", "钢", "塑料", "石材" };

        private OCCTProxy m_proxy = new OCCTProxy();
        private MouseMode m_mouseMode = MouseMode.None;
        private bool m_bCtrl;
        private bool m_bShift;
        /// <summary>
        /// True between a left-button press in this view and its release; OnMouseMove and OnMouseUp
        /// ignore input without it.
        /// </summary>
        private bool m_bDrag;
        private Point m_ptStart;
        /// <summary>
        /// Position of the previous move event, so each move applies only the change since then,
        /// not since the press.
        /// </summary>
        private Point m_ptLast;
        /// <summary>
        /// Starts at -1 and goes back to -1 in RemoveAllData.
        /// </summary>
        private int m_iComID = -1;

        public event EventHandler ZoomingFinished;
        public event EventHandler AvaliabiltyOfOperationsChanged;

        public OCCViewer()
        {
            // TopLevel must be false before the form can be placed inside another control; no
            // border and Fill make it cover that control.
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The component picked by the last click in this view, -1 for none.
        /// </summary>
        public int ComID
        {
            get { return m_iComID; }
        }

        #region Components

        /// <summary>
        /// Hands the component's points to the proxy: the plan outline extruded up by its height,
        /// the stair profiles along their vectors, the rebar polylines and the box.
        /// </summary>
        public void AddComponent(CDMCompoment cdmCom)
        {
            // Every profile goes into this one flat x,y,z list, which carries no marker of where
            // one profile ends.
            List<double> listXYZ = new List<double>();
            // Plan outline: each point is followed by a copy raised by m_dHeight, e.g. (1,2,0)
            // with height 3 adds 1,2,0 and then 1,2,3.
            AddProfile(listXYZ, cdmCom.m_arrPt3D, new CDMPt3D(0, 0, cdmCom.m_dHeight));
            // The stair profiles need exactly three vectors, one for each profile; otherwise all
            // three are skipped.
            if (cdmCom.m_arrVec3D != null && cdmCom.m_arrVec3D.Length == 3)
            {
                AddProfile(listXYZ, cdmCom.m_arrPt3DStair, cdmCom.m_arrVec3D[0]);
                AddProfile(listXYZ, cdmCom.m_arrPt3DStairBan, cdmCom.m_arrVec3D[1]);
                AddProfile(listXYZ, cdmCom.m_arrPt3DStairLiang, cdmCom.m_arrVec3D[2]);
            }
            if (cdmCom.m_arrArrPt3DGJ != null)
            {
                foreach (CDMPt3D[] arrPt3D in cdmCom.m_arrArrPt3DGJ)
                {
                    // Rebar polylines are added without a vector, so each point appears once.
                    AddProfile(listXYZ, arrPt3D, null);
                }
            }
            CDMDataRect cdmRect = cdmCom.m_cdmDataRect;
            if (cdmRect != null)
            {
                // The box is centred on m_ptCenter and ptMin is its lowest corner, e.g. centre
                // (0,0,0), length 4, width 2 and height 6 give (-2,-1,-3).
                CDMPt3D ptMin = new CDMPt3D(cdmRect.m_ptCenter.m_dX - cdmRect.m_dLen / 2, cdmRect.m_ptCenter.m_dY - cdmRect.m_dWidth / 2, cdmRect.m_ptCenter.m_dZ - cdmRect.m_dHeight / 2);
                // The four bottom corners all start at ptMin and are shifted below to give, in
                // order, min, +length, +length+width and +width.
                CDMPt3D[] arrCorner = { ptMin, new CDMPt3D(ptMin), new CDMPt3D(ptMin), new CDMPt3D(ptMin) };
                arrCorner[1].m_dX += cdmRect.m_dLen;
                arrCorner[2].m_dX += cdmRect.m_dLen;
                arrCorner[2].m_dY += cdmRect.m_dWidth;
                arrCorner[3].m_dY += cdmRect.m_dWidth;
                // Extruding the bottom rectangle by the box height gives the eight corners, each
                // bottom corner followed by the one above it.
                AddProfile(listXYZ, arrCorner, new CDMPt3D(0, 0, cdmRect.m_dHeight));
            }
            MyColor myColor = cdmCom.m_myColor;
            // Colour channels are truncated to int; the component's id and number go with the
            // points.
            m_proxy.AddShape(cdmCom.m_iComID, cdmCom.m_strNumber, listXYZ.ToArray(), (int)myColor.m_dRed, (int)myColor.m_dGreen, (int)myColor.m_dBlue);
        }

        /// <summary>
        /// Adds the profile's points and, with a vector, the same points moved by it.
        /// </summary>
        private static void AddProfile(List<double> listXYZ, CDMPt3D[] arrPt3D, CDMPt3D vec)
        {
            // A missing profile adds nothing.
            if (arrPt3D == null)
            {
                return;
            }
            foreach (CDMPt3D pt in arrPt3D)
            {
                // Each point adds three values, or six with a vector: the point, then the point
                // plus the vector.
                listXYZ.AddRange(new double[] { pt.m_dX, pt.m_dY, pt.m_dZ });
                if (vec != null)
                {
                    listXYZ.AddRange(new double[] { pt.m_dX + vec.m_dX, pt.m_dY + vec.m_dY, pt.m_dZ + vec.m_dZ });
                }
            }
        }

        public void RemoveAllData()
        {
            m_proxy.RemoveAll();
            // Clears the pick so that ComID no longer names a removed component.
            m_iComID = -1;
        }

        public void ShowComponent(CDMCompoment cdmCom)
        {
            ShowComponent(cdmCom.m_iComID);
        }

        public void ShowComponent(int iComID)
        {
            m_proxy.SetShown(iComID, true);
        }

        public void HideComponent(CDMCompoment cdmCom)
        {
            HideComponent(cdmCom.m_iComID);
        }

        public void HideComponent(int iComID)
        {
            m_proxy.SetShown(iComID, false);
        }

        /// <summary>
        /// Declared with new, this hides Control.Update, so a call made through a Control reference
        /// repaints the form instead of redrawing the proxy's view.
        /// </summary>
        public new void Update()
        {
            m_proxy.Redraw();
        }

        public bool HighLightComponent(CDMCompoment cdmCom)
        {
            return m_proxy.SetHighLight(cdmCom.m_iComID, true);
        }

        public void UnHighLightComponent(CDMCompoment cdmCom)
        {
            m_proxy.SetHighLight(cdmCom.m_iComID, false);
        }

        /// <summary>
        /// Shows the component in the change colour until UnChangeModeComponent.
        /// </summary>
        public bool ChangeModeComponent(CDMCompoment cdmCom)
        {
            return m_proxy.SetChangeMode(cdmCom.m_iComID, true);
        }

        public void UnChangeModeComponent(CDMCompoment cdmCom)
        {
            m_proxy.SetChangeMode(cdmCom.m_iComID, false);
        }

        public void SetAllDataTransparency(int iValue)
        {
            m_proxy.SetTransparency(iValue, true);
        }

        public void SetBackgroundColor(int iRed, int iGreen, int iBlue)
        {
            m_proxy.SetBackgroundColor(iRed, iGreen, iBlue);
            // Keeps the form's own background in the same colour as the one given to the proxy.
            BackColor = System.Drawing.Color.FromArgb(iRed, iGreen, iBlue);
        }

        #endregion

        #region Views

        public void FitAll()
        {
            m_proxy.FitAll();
        }

        public void FrontView()
        {
            m_proxy.SetView("Front");
        }

        public void BackView()
        {
            m_proxy.SetView("Back");
        }

        public void TopView()
        {
            m_proxy.SetView("Top");
        }

        public void BottomView()
        {
            m_proxy.SetView("Bottom");
        }

        public void LeftView()
        {
            m_proxy.SetView("Left");
        }

        public void RightView()
        {
            m_proxy.SetView("Right");
        }

        public void AxoView()
        {
            m_proxy.SetView("Axo");
        }

        public void Reset()
        {
            // The axonometric direction is set before FitAll, so the fit is computed for that
            // direction.
            m_proxy.SetView("Axo");
            m_proxy.FitAll();
        }

        public void HiddenOff()
        {
            m_proxy.SetHiddenLineRemoval(false);
        }

        public void HiddenOn()
        {
            m_proxy.SetHiddenLineRemoval(true);
        }

        #endregion

        #region Mouse and keys

        public void ZoomWindow()
        {
            // The mode takes effect on the next left-button drag and ends when that button is
            // released.
            m_mouseMode = MouseMode.ZoomWindow;
        }

        public void DynamicZooming()
        {
            m_mouseMode = MouseMode.DynamicZooming;
        }

        public void DynamicPanning()
        {
            m_mouseMode = MouseMode.DynamicPanning;
        }

        public void GlobalPanning()
        {
            m_mouseMode = MouseMode.GlobalPanning;
        }

        public void DynamicRotation()
        {
            m_mouseMode = MouseMode.DynamicRotation;
        }

        /// <summary>
        /// Takes WPF keys, so WPF key events are forwarded here by the caller; keys other than Ctrl
        /// and Shift are ignored.
        /// </summary>
        public void OnKeyDown(System.Windows.Input.Key key)
        {
            if (key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl)
            {
                m_bCtrl = true;
            }
            else if (key == System.Windows.Input.Key.LeftShift || key == System.Windows.Input.Key.RightShift)
            {
                m_bShift = true;
            }
        }

        public void OnKeyUp()
        {
            // Any key release clears both flags, even when the released key was neither Ctrl nor
            // Shift.
            m_bCtrl = false;
            m_bShift = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button starts a drag; other buttons leave the state as it is.
            if (e.Button == MouseButtons.Left)
            {
                m_bDrag = true;
                m_ptStart = e.Location;
                m_ptLast = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!m_bDrag)
            {
                return;
            }
            // Deltas are in pixels since the previous move, with screen y growing downward.
            int iDX = e.X - m_ptLast.X;
            int iDY = e.Y - m_ptLast.Y;
            m_ptLast = e.Location;
            // Holding Ctrl zooms whatever the mode. The factor is 1.01 per pixel of
            // rightward-minus-downward motion: 10 right and 10 up give 1.01^20 ≈ 1.22, while
            // moving left or down gives a factor below 1.
            if (m_bCtrl || m_mouseMode == MouseMode.DynamicZooming)
            {
                m_proxy.Zoom(Math.Pow(1.01, iDX - iDY));
            }
            else if (m_mouseMode == MouseMode.DynamicPanning)
            {
                // Screen y grows downward, so dragging up passes a positive second value.
                m_proxy.Pan(iDX, -iDY);
            }
            else if (m_mouseMode == MouseMode.DynamicRotation)
            {
                // Rotation receives the raw deltas, without the sign flip used for panning.
                m_proxy.Rotate(iDX, iDY);
            }
        }

        /// <summary>
        /// Ends the drag that carries out the mouse mode; with no mode a click picks.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // A release of another button, or one with no press in this view, does nothing and
            // keeps the mode.
            if (e.Button != MouseButtons.Left || !m_bDrag)
            {
                return;
            }
            m_bDrag = false;
            int iWidth = ClientSize.Width;
            int iHeight = ClientSize.Height;
            if (m_mouseMode == MouseMode.ZoomWindow)
            {
                int iRectWidth = Math.Abs(e.X - m_ptStart.X);
                int iRectHeight = Math.Abs(e.Y - m_ptStart.Y);
                // A zero-width or zero-height rectangle would divide by zero, so it skips the pan
                // and zoom and only raises ZoomingFinished.
                if (iRectWidth > 0 && iRectHeight > 0)
                {
                    // First pans the rectangle's centre to the view's centre, then zooms by the
                    // smaller ratio so that the whole rectangle fits: in an 800x600 view a 200x100
                    // rectangle gives min(4,6) = 4.
                    m_proxy.Pan(iWidth / 2.0 - (e.X + m_ptStart.X) / 2.0, (e.Y + m_ptStart.Y) / 2.0 - iHeight / 2.0);
                    m_proxy.Zoom(Math.Min((double)iWidth / iRectWidth, (double)iHeight / iRectHeight));
                }
                // Raised whether or not a zoom was applied.
                ZoomingFinished?.Invoke(this, EventArgs.Empty);
            }
            else if (m_mouseMode == MouseMode.GlobalPanning)
            {
                // Pans the released point to the centre: in an 800x600 view a release at (500,200)
                // gives (400-500, 200-300) = (-100,-100).
                m_proxy.Pan(iWidth / 2.0 - e.X, e.Y - iHeight / 2.0);
            }
            else if (m_mouseMode == MouseMode.None && !m_bCtrl)
            {
                // The id returned by the proxy replaces ComID, and the client size is passed along
                // with the click point.
                m_iComID = m_proxy.Pick(e.X, e.Y, iWidth, iHeight, m_bShift);
                RaiseAvaliabiltyOfOperationsChanged();
            }
            // Every handled left release ends the mode, so each mode applies once.
            m_mouseMode = MouseMode.None;
        }

        #endregion

        #region Display of the selected components, all when none is selected

        public bool IsWireframeEnabled
        {
            // Asks HasTargetInMode with true, while Wireframe() sets the mode with false;
            // IsShadingEnabled is paired the other way round.
            get { return m_proxy.HasTargetInMode(true); }
        }

        public bool IsShadingEnabled
        {
            get { return m_proxy.HasTargetInMode(false); }
        }

        public bool IsColorEnabled
        {
            // Colour, material, transparency and delete share the same test: whether the proxy has
            // any targets.
            get { return m_proxy.HasTargets(); }
        }

        public bool IsMaterialEnabled
        {
            get { return m_proxy.HasTargets(); }
        }

        public bool IsTransparencyEnabled
        {
            get { return m_proxy.HasTargets(); }
        }

        public bool IsDeleteEnabled
        {
            get { return m_proxy.HasTargets(); }
        }

        private void RaiseAvaliabiltyOfOperationsChanged()
        {
            AvaliabiltyOfOperationsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each display change raises the availability event because IsWireframeEnabled and
        /// IsShadingEnabled depend on the targets' current modes.
        /// </summary>
        public void Wireframe()
        {
            m_proxy.SetDisplayMode(false);
            RaiseAvaliabiltyOfOperationsChanged();
        }

        public void Shading()
        {
            m_proxy.SetDisplayMode(true);
            RaiseAvaliabiltyOfOperationsChanged();
        }

        public void Color()
        {
            // Cancelling the dialog changes nothing and raises no event.
            using (ColorDialog dialog = new ColorDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_proxy.SetColor(dialog.Color.R, dialog.Color.G, dialog.Color.B);
                    RaiseAvaliabiltyOfOperationsChanged();
                }
            }
        }

        public void Material()
        {
            // The first material is preselected, so OK always has an item to send.
            ComboBox comboMaterial = new ComboBox();
            comboMaterial.DropDownStyle = ComboBoxStyle.DropDownList;
            comboMaterial.Items.AddRange(m_arrMaterial);
            comboMaterial.SelectedIndex = 0;
            // Disposing the prompt also disposes the combo box it holds, which happens only after
            // the selection has been read.
            using (Form formPrompt = CreatePrompt("材质", comboMaterial))
            {
                if (formPrompt.ShowDialog() == DialogResult.OK)
                {
                    m_proxy.SetMaterial(comboMaterial.SelectedItem.ToString());
                    RaiseAvaliabiltyOfOperationsChanged();
                }
            }
        }

        public void Transparency()
        {
            NumericUpDown numTransparency = new NumericUpDown();
            // Bounds the value to 0–100 before it is cast to int.
            numTransparency.Minimum = 0;
            numTransparency.Maximum = 100;
            using (Form formPrompt = CreatePrompt("透明度(0-100)", numTransparency))
            {
                if (formPrompt.ShowDialog() == DialogResult.OK)
                {
                    // Passes false as the second argument, where SetAllDataTransparency passes
                    // true.
                    m_proxy.SetTransparency((int)numTransparency.Value, false);
                    RaiseAvaliabiltyOfOperationsChanged();
                }
            }
        }

        public void Delete()
        {
            m_proxy.EraseTargets();
            RaiseAvaliabiltyOfOperationsChanged();
        }

        /// <summary>
        /// A small dialog with the input control and an OK button.
        /// </summary>
        private static Form CreatePrompt(string sTitle, Control ctrlInput)
        {
            Form formPrompt = new Form();
            formPrompt.Text = sTitle;
            formPrompt.FormBorderStyle = FormBorderStyle.FixedDialog;
            formPrompt.StartPosition = FormStartPosition.CenterScreen;
            formPrompt.MinimizeBox = false;
            formPrompt.MaximizeBox = false;
            formPrompt.ClientSize = new Size(240, 74);
            // The input sits above the OK button inside the fixed 240x74 client area.
            ctrlInput.SetBounds(10, 10, 220, 24);
            Button btnOK = new Button();
            btnOK.Text = "确定";
            // This DialogResult makes the button close the modal dialog with OK, and AcceptButton
            // lets Enter do the same; closing from the title bar gives Cancel.
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(155, 42, 75, 24);
            formPrompt.Controls.Add(ctrlInput);
            formPrompt.Controls.Add(btnOK);
            formPrompt.AcceptButton = btnOK;
            return formPrompt;
        }

        #endregion

        #region Import and export

        private static string GetFilter(ModelFormat format)
        {
            // Each filter is a description|pattern pair for the file dialogs; any format not
            // listed here, which leaves IMAGE, gets the image filter.
            switch (format)
            {
                case ModelFormat.BREP:
                    return "BREP (*.brep;*.rle)|*.brep;*.rle";
                case ModelFormat.STEP:
                    return "STEP (*.step;*.stp)|*.step;*.stp";
                case ModelFormat.IGES:
                    return "IGES (*.iges;*.igs)|*.iges;*.igs";
                case ModelFormat.VRML:
                    return "VRML (*.vrml;*.wrl)|*.vrml;*.wrl";
                case ModelFormat.STL:
                    return "STL (*.stl)|*.stl";
                default:
                    return "图像 (*.bmp;*.gif;*.jpg;*.png)|*.bmp;*.gif;*.jpg;*.png";
            }
        }

        public void ImportModel(ModelFormat format)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = GetFilter(format);
                // A cancelled dialog skips the translation; true marks an import, and a false
                // result shows an error with the file path.
                if (dialog.ShowDialog() == DialogResult.OK && !m_proxy.TranslateModel(dialog.FileName, (int)format, true))
                {
                    MessageBox.Show("导入失败:" + dialog.FileName, "错误");
                }
            }
        }

        public void ExportModel(ModelFormat format)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = GetFilter(format);
                // Works like import, but passes false as the direction flag.
                if (dialog.ShowDialog() == DialogResult.OK && !m_proxy.TranslateModel(dialog.FileName, (int)format, false))
                {
                    MessageBox.Show("导出失败:" + dialog.FileName, "错误");
                }
            }
        }

        #endregion
    }
}
