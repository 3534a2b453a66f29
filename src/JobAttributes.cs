/*
 * Holds a job's media and finishing settings as a plain value object with sixteen properties:
 * eight numeric or boolean ones and eight strings that start as empty strings. The copy
 * constructor, ==, GetHashCode and ToString each cover all sixteen properties, so a property added
 * later must be added to all four or copies and comparisons will ignore it. Equals and != both
 * route through == for the property-by-property comparison.
 */
namespace Ixvera.IFace.Logmonitor {
    public class JobAttributes
        {
        public int MediaWidth { get; set; }
        public int MediaHeight { get; set; }
        public int MediaWeight { get; set; }
        public bool IsDuplex { get; set; }
        public int MediaPunchCount { get; set; }
        public int MediaCyclicity { get; set; }
        public bool IsTabInclusiveMedia { get; set; }
        public bool IsInsertMedia { get; set; }
        /// <summary>
        /// String properties default to "" rather than null, so only an explicit null assignment
        /// reaches the 'none' branches in ToString.
        /// </summary>
        public string MediaName { get; set; } = "";
        public string OutputMri { get; set; } = "";
        public string Staple { get; set; } = "";
        public string Fold { get; set; } = "";
        public string Punch { get; set; } = "";
        public string MediaType { get; set; } = "";
        public string MediaColor { get; set; } = "";
        public string MediaFeedDirection { get; set; } = "";

        public JobAttributes()
        {
        }

        /// <summary>
        /// Copies each of the sixteen properties from orig; orig must not be null or the first
        /// property read throws.
        /// </summary>
        public JobAttributes(JobAttributes orig)
        {
        MediaWidth=orig.MediaWidth;
        MediaHeight=orig.MediaHeight;
        MediaWeight=orig.MediaWeight;
        MediaName=orig.MediaName;
        IsDuplex=orig.IsDuplex;
        OutputMri=orig.OutputMri;
        Staple=orig.Staple;
        Fold=orig.Fold;
        Punch=orig.Punch;
        MediaType=orig.MediaType;
        MediaColor=orig.MediaColor;
        MediaPunchCount=orig.MediaPunchCount;
        MediaCyclicity=orig.MediaCyclicity;
        IsTabInclusiveMedia=orig.IsTabInclusiveMedia;
        IsInsertMedia=orig.IsInsertMedia;
        MediaFeedDirection=orig.MediaFeedDirection;
        }


        /// <summary>
        /// Returns true for the same reference or two nulls and false when exactly one side is
        /// null; otherwise it compares every property by value, strings included, since string ==
        /// compares contents.
        /// </summary>
        public static bool operator== (JobAttributes lhs, JobAttributes rhs)
        {
            if (ReferenceEquals(lhs, rhs)) {
                return true;
            }
            if ( (lhs as object) == null || (rhs as object) == null)
            {
                return false;
            }
            // Each comparison becomes 1 or 0 and they are joined with bitwise &, so all sixteen
            // comparisons run and the result is nonzero only if every one matched; e.g. widths 210
            // and 210 but heights 297 and 298 give 1 & 1 & 0 ... = 0, so false.
            return (1
             & (lhs.MediaWidth==rhs.MediaWidth ? 1 : 0)
             & (lhs.MediaHeight==rhs.MediaHeight ? 1 : 0)
             & (lhs.MediaWeight==rhs.MediaWeight ? 1 : 0)
             & (lhs.MediaName==rhs.MediaName ? 1 : 0)
             & (lhs.IsDuplex==rhs.IsDuplex ? 1 : 0)
             & (lhs.OutputMri==rhs.OutputMri ? 1 : 0)
             & (lhs.Staple==rhs.Staple ? 1 : 0)
             & (lhs.Fold==rhs.Fold ? 1 : 0)
             & (lhs.Punch==rhs.Punch ? 1 : 0)
             & (lhs.MediaType==rhs.MediaType ? 1 : 0)
             & (lhs.MediaColor==rhs.MediaColor ? 1 : 0)
             & (lhs.MediaPunchCount==rhs.MediaPunchCount ? 1 : 0)
             & (lhs.MediaCyclicity==rhs.MediaCyclicity ? 1 : 0)
             & (lhs.IsTabInclusiveMedia==rhs.IsTabInclusiveMedia ? 1 : 0)
             & (lhs.IsInsertMedia==rhs.IsInsertMedia ? 1 : 0)
             & (lhs.MediaFeedDirection==rhs.MediaFeedDirection ? 1 : 0)
            ) != 0;

        }

        /// <summary>
        /// Builds one line starting with "JobAttributes" followed by "; name=value" pairs in a
        /// fixed order; a default instance begins "JobAttributes; media_width=0; media_height=0;
        /// media_weight=0; media_name=; is_duplex=False".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("JobAttributes");
            
            sb.Append("; media_width=");
            sb.Append(MediaWidth.ToString());
            
            sb.Append("; media_height=");
            sb.Append(MediaHeight.ToString());
            
            sb.Append("; media_weight=");
            sb.Append(MediaWeight.ToString());
            
            // A null string is shown as 'none' in quotes, while an empty string leaves nothing
            // after the equals sign, so the two remain distinguishable in output.
            if (MediaName != null)
            {
            sb.Append("; media_name=");
            sb.Append(MediaName.ToString());
            }
            else
            {
              sb.Append("; media_name='none'");
            }
            
            sb.Append("; is_duplex=");
            sb.Append(IsDuplex.ToString());
            
            if (OutputMri != null)
            {
            sb.Append("; output_mri=");
            sb.Append(OutputMri.ToString());
            }
            else
            {
              sb.Append("; output_mri='none'");
            }
            
            if (Staple != null)
            {
            sb.Append("; staple=");
            sb.Append(Staple.ToString());
            }
            else
            {
              sb.Append("; staple='none'");
            }
            
            if (Fold != null)
            {
            sb.Append("; fold=");
            sb.Append(Fold.ToString());
            }
            else
            {
              sb.Append("; fold='none'");
            }
            
            if (Punch != null)
            {
            sb.Append("; punch=");
            sb.Append(Punch.ToString());
            }
            else
            {
              sb.Append("; punch='none'");
            }
            
            if (MediaType != null)
            {
            sb.Append("; media_type=");
            sb.Append(MediaType.ToString());
            }
            else
            {
              sb.Append("; media_type='none'");
            }
            
            if (MediaColor != null)
            {
            sb.Append("; media_color=");
            sb.Append(MediaColor.ToString());
            }
            else
            {
              sb.Append("; media_color='none'");
            }
            
            sb.Append("; media_punch_count=");
            sb.Append(MediaPunchCount.ToString());
            
            sb.Append("; media_cyclicity=");
            sb.Append(MediaCyclicity.ToString());
            
            sb.Append("; is_tab_inclusive_media=");
            sb.Append(IsTabInclusiveMedia.ToString());
            
            sb.Append("; is_insert_media=");
            sb.Append(IsInsertMedia.ToString());
            
            if (MediaFeedDirection != null)
            {
            sb.Append("; media_feed_direction=");
            sb.Append(MediaFeedDirection.ToString());
            }
            else
            {
              sb.Append("; media_feed_direction='none'");
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Null and non-JobAttributes objects give false before the cast; otherwise the result is
        /// the same as ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj is JobAttributes && this == (JobAttributes)obj;
        }

        /// <summary>
        /// XORs the hashes of all sixteen properties, skipping null strings so they add nothing.
        /// Because XOR ignores order, swapping the width and height values gives the same hash,
        /// which is allowed since equal objects still get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int value = 0;
          value ^= this.MediaWidth.GetHashCode();
          value ^= this.MediaHeight.GetHashCode();
          value ^= this.MediaWeight.GetHashCode();
          if (MediaName != null) {
          value ^= this.MediaName.GetHashCode();
            }
          value ^= this.IsDuplex.GetHashCode();
          if (OutputMri != null) {
          value ^= this.OutputMri.GetHashCode();
            }
          if (Staple != null) {
          value ^= this.Staple.GetHashCode();
            }
          if (Fold != null) {
          value ^= this.Fold.GetHashCode();
            }
          if (Punch != null) {
          value ^= this.Punch.GetHashCode();
            }
          if (MediaType != null) {
          value ^= this.MediaType.GetHashCode();
            }
          if (MediaColor != null) {
          value ^= this.MediaColor.GetHashCode();
            }
          value ^= this.MediaPunchCount.GetHashCode();
          value ^= this.MediaCyclicity.GetHashCode();
          value ^= this.IsTabInclusiveMedia.GetHashCode();
          value ^= this.IsInsertMedia.GetHashCode();
          if (MediaFeedDirection != null) {
          value ^= this.MediaFeedDirection.GetHashCode();
            }
            return value;
        }

        /// <summary>
        /// Defined as the negation of == so the two operators cannot disagree.
        /// </summary>
        public static bool operator!= (JobAttributes lhs, JobAttributes rhs)
        {
            return !(lhs == rhs);
        }
    }
}
