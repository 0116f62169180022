/*
 * Holds the records of a bundle version list: one entry per file with its name, relative path,
 * MD5, size and dependency names. It also has a resource-name to bundle-name pair.
 */
using System.Text;
using System.Collections.Generic;

namespace Bundle
{

	public class BundleDataConfig
	{
        public string mDataName;//文件的关键名字
        public string RelativePath;//相对过的路径
		public string mMD5;
		public long mFileSize;
		public List<string> mDependDataGroup;//依赖的实际文件名字，名字就是文件名

        /// <summary>
        /// Each dependency is followed by '#', so ["a", "b"] becomes "a#b#". The setter splits on
        /// '#', drops empty pieces and replaces the list, so "a#b#" turns back into ["a", "b"].
        /// </summary>
        public string DependDataStr
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (mDependDataGroup != null)
                    for (int i = 0; i < mDependDataGroup.Count; i++)
                    {
                        sb.Append(mDependDataGroup[i]);
                        sb.Append("#");
                    }
                return sb.ToString();
            }
            set
            {
                mDependDataGroup = new List<string>();
                string[] dependNames = value.Split('#');
                for (int i = 0; i < dependNames.Length; i++)
                {
                    if (!string.IsNullOrEmpty(dependNames[i]))
                    {
                        mDependDataGroup.Add(dependNames[i]);
                    }
                }
            }
        }
	}


/// <summary>
/// 资源名字对应Bundle名字的配置方案
/// </summary>
public class BundleNameSwithData
{
    public string ResName;
    public string BundleName;
}

}
