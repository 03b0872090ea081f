// Stand-in for OCCTProxy, the native C++/CLI proxy through which OpenCASCADE draws the 3D views.
// OpenCASCADE cannot be had on this machine, so this class draws nothing. It keeps the scene that
// OCCViewer's calls build (components by ID with their display state, the selection, the
// background colour and the view), picks by plan extents, and writes an export as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

class OCCTProxy
{
    private class ProxyShape
    {
        public string m_sNumber;
        public double[] m_arrXYZ;//x, y, z of every point
        public double m_dMinX;
        public double m_dMinY;
        public double m_dMaxX;
        public double m_dMaxY;
        public double m_dMaxZ;
        public bool m_bShown = true;
        public bool m_bHighLight;
        public bool m_bChangeMode;
        public int m_iRed;
        public int m_iGreen;
        public int m_iBlue;
        public string m_sMaterial = "";
        public int m_iTransparency;
        public bool m_bShading;
    }

    private Dictionary<int, ProxyShape> m_dicIDToShape = new Dictionary<int, ProxyShape>();
    private HashSet<int> m_setSelected = new HashSet<int>();
    private List<string> m_listImported = new List<string>();
    private int[] m_arrBackground = { 0, 0, 0 };
    private string m_sView = "Axo";
    private double m_dScale = 1;
    private double m_dPanX;
    private double m_dPanY;
    private double m_dAngleX;
    private double m_dAngleY;
    private bool m_bHiddenLineRemoval = true;

    /// <summary>
    /// Adds a shape, or replaces the one with the same ID.
    /// </summary>
    public void AddShape(int iID, string sNumber, double[] arrXYZ, int iRed, int iGreen, int iBlue)
    {
        ProxyShape shape = new ProxyShape();
        shape.m_sNumber = sNumber;
        shape.m_arrXYZ = arrXYZ;
        shape.m_iRed = iRed;
        shape.m_iGreen = iGreen;
        shape.m_iBlue = iBlue;
        shape.m_dMinX = shape.m_dMinY = double.MaxValue;
        shape.m_dMaxX = shape.m_dMaxY = shape.m_dMaxZ = double.MinValue;
        for (int i = 0; i + 2 < arrXYZ.Length; i += 3)
        {
            shape.m_dMinX = Math.Min(shape.m_dMinX, arrXYZ[i]);
            shape.m_dMaxX = Math.Max(shape.m_dMaxX, arrXYZ[i]);
            shape.m_dMinY = Math.Min(shape.m_dMinY, arrXYZ[i + 1]);
            shape.m_dMaxY = Math.Max(shape.m_dMaxY, arrXYZ[i + 1]);
            shape.m_dMaxZ = Math.Max(shape.m_dMaxZ, arrXYZ[i + 2]);
        }
        m_dicIDToShape[iID] = shape;
    }

    public void RemoveAll()
    {
        m_dicIDToShape.Clear();
        m_setSelected.Clear();
    }

    private ProxyShape FindShape(int iID)
    {
        ProxyShape shape;
        m_dicIDToShape.TryGetValue(iID, out shape);
        return shape;
    }

    public bool SetShown(int iID, bool bShown)
    {
        ProxyShape shape = FindShape(iID);
        if (shape != null)
        {
            shape.m_bShown = bShown;
        }
        return shape != null;
    }

    public bool SetHighLight(int iID, bool bHighLight)
    {
        ProxyShape shape = FindShape(iID);
        if (shape != null)
        {
            shape.m_bHighLight = bHighLight;
        }
        return shape != null;
    }

    /// <summary>
    /// A shape in change mode is shown in the change colour instead of its own.
    /// </summary>
    public bool SetChangeMode(int iID, bool bChangeMode)
    {
        ProxyShape shape = FindShape(iID);
        if (shape != null)
        {
            shape.m_bChangeMode = bChangeMode;
        }
        return shape != null;
    }

    public void SetBackgroundColor(int iRed, int iGreen, int iBlue)
    {
        m_arrBackground = new int[] { iRed, iGreen, iBlue };
    }

    /// <summary>
    /// The shapes that the display commands change: the selected ones, all when none is selected.
    /// </summary>
    private List<ProxyShape> Targets()
    {
        if (m_setSelected.Count == 0)
        {
            return m_dicIDToShape.Values.ToList();
        }
        return m_setSelected.Where(m_dicIDToShape.ContainsKey).Select(iID => m_dicIDToShape[iID]).ToList();
    }

    public bool HasTargets()
    {
        return Targets().Count > 0;
    }

    public bool HasTargetInMode(bool bShading)
    {
        return Targets().Any(shape => shape.m_bShading == bShading);
    }

    public void SetDisplayMode(bool bShading)
    {
        Targets().ForEach(shape => shape.m_bShading = bShading);
    }

    public void SetColor(int iRed, int iGreen, int iBlue)
    {
        foreach (ProxyShape shape in Targets())
        {
            shape.m_iRed = iRed;
            shape.m_iGreen = iGreen;
            shape.m_iBlue = iBlue;
        }
    }

    public void SetMaterial(string sMaterial)
    {
        Targets().ForEach(shape => shape.m_sMaterial = sMaterial);
    }

    /// <summary>
    /// 0 is opaque, 100 fully transparent; bAll takes every shape whatever the selection.
    /// </summary>
    public void SetTransparency(int iValue, bool bAll)
    {
        List<ProxyShape> listShape = bAll ? m_dicIDToShape.Values.ToList() : Targets();
        listShape.ForEach(shape => shape.m_iTransparency = iValue);
    }

    public void EraseTargets()
    {
        if (m_setSelected.Count == 0)
        {
            RemoveAll();
            return;
        }
        foreach (int iID in m_setSelected)
        {
            m_dicIDToShape.Remove(iID);
        }
        m_setSelected.Clear();
    }

    /// <summary>
    /// Maps the client area onto the plan extents of the shown shapes and returns the ID of the
    /// highest shown shape whose plan box holds the point, -1 for none. bAdd keeps the selection
    /// and adds to it.
    /// </summary>
    public int Pick(int iX, int iY, int iWidth, int iHeight, bool bAdd)
    {
        if (!bAdd)
        {
            m_setSelected.Clear();
        }
        List<KeyValuePair<int, ProxyShape>> listShown = m_dicIDToShape.Where(kv => kv.Value.m_bShown && kv.Value.m_arrXYZ.Length >= 3).ToList();
        if (listShown.Count == 0 || iWidth <= 0 || iHeight <= 0)
        {
            return -1;
        }
        double dMinX = listShown.Min(kv => kv.Value.m_dMinX);
        double dMaxX = listShown.Max(kv => kv.Value.m_dMaxX);
        double dMinY = listShown.Min(kv => kv.Value.m_dMinY);
        double dMaxY = listShown.Max(kv => kv.Value.m_dMaxY);
        // The client area's y runs downward, the plan's Y upward.
        double dX = dMinX + (dMaxX - dMinX) * iX / iWidth;
        double dY = dMaxY - (dMaxY - dMinY) * iY / iHeight;
        int iPicked = -1;
        double dTop = double.MinValue;
        foreach (KeyValuePair<int, ProxyShape> kv in listShown)
        {
            ProxyShape shape = kv.Value;
            if (dX >= shape.m_dMinX && dX <= shape.m_dMaxX && dY >= shape.m_dMinY && dY <= shape.m_dMaxY && shape.m_dMaxZ > dTop)
            {
                iPicked = kv.Key;
                dTop = shape.m_dMaxZ;
            }
        }
        if (iPicked >= 0)
        {
            m_setSelected.Add(iPicked);
        }
        return iPicked;
    }

    public void SetView(string sView)
    {
        m_sView = sView;
        m_dAngleX = 0;
        m_dAngleY = 0;
    }

    public void FitAll()
    {
        m_dScale = 1;
        m_dPanX = 0;
        m_dPanY = 0;
    }

    public void Zoom(double dFactor)
    {
        m_dScale *= dFactor;
    }

    public void Pan(double dX, double dY)
    {
        m_dPanX += dX / m_dScale;
        m_dPanY += dY / m_dScale;
    }

    public void Rotate(double dX, double dY)
    {
        m_dAngleX += dX;
        m_dAngleY += dY;
    }

    public void SetHiddenLineRemoval(bool bOn)
    {
        m_bHiddenLineRemoval = bOn;
    }

    public void Redraw()
    {
        // Nothing is drawn by this stand-in.
    }

    /// <summary>
    /// An import records an existing non-empty file; an export writes the shown shapes' numbers
    /// and points to the file as text, one shape a line.
    /// </summary>
    public bool TranslateModel(string sPath, int iFormat, bool bImport)
    {
        try
        {
            if (bImport)
            {
                if (!File.Exists(sPath) || new FileInfo(sPath).Length == 0)
                {
                    return false;
                }
                m_listImported.Add(sPath);
                return true;
            }
            using (StreamWriter writer = new StreamWriter(sPath))
            {
                foreach (ProxyShape shape in m_dicIDToShape.Values.Where(shape => shape.m_bShown))
                {
                    List<string> listPt = new List<string>();
                    for (int i = 0; i + 2 < shape.m_arrXYZ.Length; i += 3)
                    {
                        listPt.Add(string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", shape.m_arrXYZ[i], shape.m_arrXYZ[i + 1], shape.m_arrXYZ[i + 2]));
                    }
                    writer.WriteLine(shape.m_sNumber + ":" + string.Join(";", listPt));
                }
            }
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
