namespace IE_WPF_WinForms
{
    /// <summary>
    /// A point of a component's geometry, in millimetres.
    /// </summary>
    class CDMPt3D
    {
        public double m_dX;
        public double m_dY;
        public double m_dZ;

        public CDMPt3D(double dX, double dY, double dZ)
        {
            m_dX = dX;
            m_dY = dY;
            m_dZ = dZ;
        }

        public CDMPt3D(CDMPt3D pt)
        {
            m_dX = pt.m_dX;
            m_dY = pt.m_dY;
            m_dZ = pt.m_dZ;
        }
    }

    /// <summary>
    /// RGB colour, each part 0–255.
    /// </summary>
    class MyColor
    {
        public double m_dRed;
        public double m_dGreen;
        public double m_dBlue;
    }

    /// <summary>
    /// A box given by its centre and its three sizes.
    /// </summary>
    class CDMDataRect
    {
        public CDMPt3D m_ptCenter;
        public double m_dLen;
        public double m_dWidth;
        public double m_dHeight;
    }

    /// <summary>
    /// One component of the CDM set as the Draw methods build it and the viewers show it.
    /// </summary>
    class CDMCompoment
    {
        public int m_iComID = -1;//-1 until AddComponentLocked numbers it
        public string m_strNumber;
        public string m_sTime;
        public int m_iTime;
        public MyColor m_myColor;
        public double m_dHeight;
        public CDMPt3D[] m_arrPt3D;//plan outline, extruded up by m_dHeight
        public CDMPt3D[][] m_arrArrPt3DGJ;//beam rebar polylines
        public CDMPt3D[] m_arrPt3DStair;//stair flight profile
        public CDMPt3D[] m_arrPt3DStairBan;//landing profile
        public CDMPt3D[] m_arrPt3DStairLiang;//landing beam profile
        public CDMPt3D[] m_arrVec3D;//extrusion vectors of the three stair profiles
        public CDMDataRect m_cdmDataRect;
    }
}
