/*
 * Holds every page setting that S3_ScenePage reads and writes, with the values a new page starts
 * from. All sub-objects are created up front, so writing a never-read page sets each presence flag
 * to true. The four *_min margins have no initializer and stay 0 until Read gives them a stored
 * value or its 15.875 fallback.
 */
using static System.Math;
using System;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_ScenePageProps
    {
		public string paperspec = "";
        public bool showregmarks;
		public float outercropmarginleft = 15.88f;
		public float outercropmargintop = 15.88f;
		public float outercropmarginright = 15.88f;
		public float outercropmarginbottom = 15.88f;
		public int npagesx = 1;
		public int npagesy = 1;
		public float croplength = 20.0f;
		public float cropthickness = 1.0f;
		public float cropborder = 2.0f;
		public float paperwidth = 210.0f;
		public float paperheight = 297.0f;
		public float carrier_alpha = 1.0f;
		public float alpha = 1.0f;
		public float arrow_alpha = 0.0f;
		public float indicator_alpha = 0.0f;
		public int regmarks_style = 0;
		public S3_Vertex carrier_offset = new S3_Vertex();
		public float carrier_angle = 0;
		public S3_SceneCarrierSheet carriersheet = new S3_SceneCarrierSheet();
		/// <summary>
		/// The two rulers differ only in the first constructor argument, false for ruler_h and true
		/// for ruler_v; both pass 20.0f.
		/// </summary>
		public S3_ScenePageRuler	ruler_h = new S3_ScenePageRuler( false, 20.0f );
		public S3_ScenePageRuler	ruler_v = new S3_ScenePageRuler( true, 20.0f );
		public bool crosshairs;
		public int regmarks_type = 0;
		public float outercropmarginleft_min;
		public float outercropmargintop_min;
		public float outercropmarginright_min;
		public float outercropmarginbottom_min;
        public int load_rule = 0;
		public string paper_size_source = "";
        public S3_SceneRegmarks regmarks = new S3_SceneRegmarks();
        public float paperoriginx = 0.0f;
        public float paperoriginy = 0.0f;
		public S3_SceneRollers rollers = new S3_SceneRollers();
        public float rollers_alpha = 0.0f;
		public bool show_printable_rect = false;
		public bool show_cuttable_rect = false;
		public S3_NodeQuad clipping_inset = new S3_NodeQuad();
    }
    
}
