/*
 * Static helpers for filesystem housekeeping and reporting. They delete files and folder trees
 * after clearing read-only flags, create empty files along with their parent folders, total the
 * file count and byte size under a folder, list paths recursively, and format byte counts with
 * binary units. The recursive methods call themselves once per subfolder and skip any folder whose
 * full path is in an optional exclusion list. Several methods swallow IO exceptions, so callers
 * get partial results or silent no-ops instead of errors.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PeriodicAccess
{
/// <summary>
/// ファイル、フォルダ関連のユーティリティクラス
/// </summary>
public class FileUtils
{
	//==================================================
	//Public static 関数群

	/// <summary>
	/// ディレクトリを削除
	/// フォルダが空になるまで再帰的に削除する。(フォルダにアクセス権限がなくても削除可)
	/// </summary>
	/// <param name="dirPath">削除するフォルダのパス</param>
	public static void DeleteDirectory(string dirPath)
	{//戻り値で処理を返していないのは削除されない状態のまま処理を終了してよいため
		try{
		DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
		// The read-only flags are cleared across the whole tree first so that the recursive delete
		// can remove entries it would otherwise refuse.
		RemoveReadonlyAttribute(dirInfo);

		dirInfo.Delete(true);
		}catch(IOException){
		}
	}

	/// <summary>
	/// 指定したフォルダ内の属性から「読み取り専用」を削除する（全ファイルを対象とする）。
	/// </summary>
	/// <param name="dirInfo">属性を削除するフォルダ</param>
	public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
	{
		try{
		//基のフォルダの属性を削除
		if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
		{
			// Assigning Normal replaces every attribute, not just ReadOnly, so flags such as
			// Hidden are dropped as well.
			dirInfo.Attributes = FileAttributes.Normal;
		}

		//フォルダ内のすべてのファイル、フォルダに対して属性を削除
		foreach (FileInfo fileInfo in dirInfo.GetFiles())
		{
			if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				fileInfo.Attributes = FileAttributes.Normal;
			}
		}
		foreach (DirectoryInfo childDirInfo in dirInfo.GetDirectories())
		{
			// Each recursive call has its own try. An IOException in one subtree ends only that
			// subtree's pass, and the parent keeps processing its remaining children.
			RemoveReadonlyAttribute(childDirInfo);
		}
		}catch(IOException){
		}
	}

	/// <summary>
	/// ファイルの削除
	/// アクセス権限がなくても削除可能
	/// </summary>
	/// <param name="filePath">ファイル削除</param>
	public static void DeleteFile(string filePath){
		// Nothing here is caught, so exceptions reach the caller; a missing file is simply a
		// no-op.
		FileInfo fileInfo = new FileInfo(filePath);
		if(fileInfo.Exists){
			if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				fileInfo.Attributes = FileAttributes.Normal;
			}
			fileInfo.Delete();
		}
	}

	/// <summary>
	/// 空ファイルの生成（フォルダの生成も行う）
	/// </summary>
	/// <param name="path">生成するファイル含めたフルパス</param>
	public static void CreteEmptyFile(string path)
	{
		// An existing file is left untouched, so this never truncates content.
		if (!File.Exists(path))
		{
			CreteDirectry(path);	//フォルダがなければ生成
			try{
			//ファイルの生成
			using (FileStream fs = File.Create(path))
			{
				if (fs != null)
					fs.Close();
			}
			}catch(UnauthorizedAccessException){
			}catch(DirectoryNotFoundException){
			}catch(IOException){
			}
		}
	}

	/// <summary>
	/// ディレクトリの生成
	/// </summary>
	/// <param name="path">生成するディレクトリを含めたフルパス</param>
	public static void CreteDirectry(string path)
	{
		// The result is null or empty for a root path or a bare file name such as "log.txt", and
		// in that case no folder is created.
		string dirName = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
		{
			try{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			}catch(DirectoryNotFoundException){
			}
		}
	}

	//----------------------------------------
	//指定したディレクトリのサイズを取得するメソッド

	/// <summary>
	/// 指定したディレクトリのサイズを取得
	/// </summary>
	/// <param name="dirInfo">サイズを求めたいディレクトリ</param>
	/// <returns>要素数0にファイル数, 要素名1にサイズの入った配列</returns>
	public static long[] GetDirectorySize(DirectoryInfo dirInfo)
	{
		return GetDirectorySize(dirInfo, true);
	}
	/// <summary>
	/// 指定したディレクトリのサイズを取得
	/// </summary>
	/// <param name="dirInfo">サイズを求めたいディレクトリ</param>
	/// <param name="subFolderCheck">サブフォルダを中身源を含めるかどうか</param>
	/// <returns>要素数0にファイル数, 要素名1にサイズの入った配列</returns>
	public static long[] GetDirectorySize(DirectoryInfo dirInfo, bool subFolderCheck)
	{
		return GetDirectorySize(dirInfo, subFolderCheck, null);
	}
	/// <summary>
	/// 指定したディレクトリのサイズを取得
	/// </summary>
	/// <param name="dirInfo">サイズを求めたいディレクトリ</param>
	/// <param name="subFolderCheck">サブフォルダを中身源を含めるかどうか</param>
	/// <param name="excludeDirPaths">サイズの計算に含めたくないフォルダのパス</param>
	/// <returns>要素数0にファイル数, 要素名1にサイズの入った配列</returns>
	public static long[] GetDirectorySize(DirectoryInfo dirInfo, bool subFolderCheck, List<string> excludeDirPaths)
	{
		long[] result = new long[2];
		result[0] = 0;
		result[1] = 0;
		// The array elements are passed by ref so that the worker overload writes the count and
		// byte total straight into the returned array.
		GetDirectorySize(dirInfo, subFolderCheck, excludeDirPaths, ref result[0], ref result[1]);
		return result;
	}
	/// <summary>
	/// 指定したディレクトリのサイズを取得
	/// </summary>
	/// <param name="dirInfo">サイズを求めたいディレクトリ</param>
	/// <param name="subFolderCheck">サブフォルダを中身源を含めるかどうか</param>
	/// <param name="excludeDirPaths">サイズの計算に含めたくないフォルダのパス</param>
	/// <param name="count">ファイル数</param>
	/// <param name="totalSize">サイズ</param>
	public static void GetDirectorySize(DirectoryInfo dirInfo, bool subFolderCheck, List<string> excludeDirPaths, ref long count, ref long totalSize)
	{
		// Both counters are reset, so any values passed in are overwritten rather than added to.
		// Child totals are merged from fresh arrays below.
		count = 0;
		totalSize = 0;

		// An UnauthorizedAccessException or IOException stops the scan of this folder, but the
		// totals gathered so far remain in the ref arguments.
		try{
		//フォルダ直下のファイルの取得
		FileInfo[] files = null;
		try{
			files = dirInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				try
				{
					//File.Exists メソッドは、ファイルが存在しない場合またはこの
					//ファイルへのパスが無効である場合(マップされていないドライブを
					//参照しているなど)は false を返します。 - MSDN
					if (File.Exists(fileInfo.FullName))
					{
						count++;
						totalSize += fileInfo.Length;
					}
				}
				catch (PathTooLongException)
				{
					//260文字以上のエラーのファイルはスルー
				}
			}
		}
		catch (PathTooLongException)
		{
			//260文字以上のエラーのファイルはスルー
		}

		//サブフォルダの取得
		long[] childSize;
		DirectoryInfo[] directorys = null;
		if (subFolderCheck)
		{
			try{
			directorys= dirInfo.GetDirectories();
			foreach (DirectoryInfo childDir in directorys)
			{
				try
				{
					//GetDirectorySizeを再帰的に呼び出すことでサイズを取得
					if (excludeDirPaths == null || !excludeDirPaths.Contains(childDir.FullName))
					//指定したパスを含まないフォルダが対象
					{
						// Example: a folder with files of 100 and 200 bytes and one child holding
						// a 50-byte file yields count 3 and size 350.
						childSize = GetDirectorySize(childDir, subFolderCheck, excludeDirPaths);
						count += childSize[0];
						totalSize += childSize[1];
					}
				}
				catch (PathTooLongException)
				{
					//260文字以上のエラーのファイルはスルー
				}
			}
			}catch (PathTooLongException)
			{
				//260文字以上のエラーのファイルはスルー
			}
		}
		}catch(UnauthorizedAccessException){
		}catch(IOException){
		}
	}

	//--------------------------------------------------

	/// <summary>
	/// 指定したパス以下のファイルとフォルダを再帰的に取得
	/// </summary>
	/// <param name="path">取得する親ディレクトリのパス</param>
	/// <returns>取得したファイルとフォルダのパスの一覧</returns>
	public static List<string> GetDirFilesPath(string path)
	{
		return GetDirFilesPath(path, null);
	}
	/// <summary>
	/// 指定したパス以下のファイルとフォルダを再帰的に取得
	/// </summary>
	/// <param name="path">取得する親ディレクトリのパス</param>
	/// <param name="errorPaths">取得できなかったパス</param>
	/// <returns>取得したファイルとフォルダのパスの一覧</returns>
	public static List<string> GetDirFilesPath(string path, List<string> errorPaths)
	{
		return GetDirFilesPath(path, errorPaths, null, true);
	}
	/// <summary>
	/// 指定したパス以下のファイルとフォルダを再帰的に取得
	/// </summary>
	/// <param name="path">取得する親ディレクトリのパス</param>
	/// <param name="errorPaths">取得できなかったパス</param>
	/// <param name="excludeDirPaths">取得したくないフォルダのパス</param>
	/// <param name="subFolderCheck">再帰的に処理させたいかどうか</param>
	/// <returns>取得したファイルとフォルダのパスの一覧</returns>
	public static List<string> GetDirFilesPath(string path, List<string> errorPaths, List<string> excludeDirPaths, bool subFolderCheck)
	{
		List<string> list = new List<string>();

		try{
		// The returned entries are full paths that start with the given path, so they can be
		// compared directly with excludeDirPaths.
		string[] fs = Directory.GetFileSystemEntries(path);
		foreach (string f in fs)
		{
			// An excluded folder is dropped together with all its contents, while files are always
			// listed.
			if (Directory.Exists(f))
			{
				if (excludeDirPaths == null || !excludeDirPaths.Contains(f))
				//指定したパスを含まないフォルダが対象
				{
					// A folder is added before its contents, so the list is in pre-order with each
					// parent preceding its descendants.
					list.Add(f);
					if (subFolderCheck)
						list.AddRange(GetDirFilesPath(f, errorPaths, excludeDirPaths, subFolderCheck));
				}
			}
			else
			{
				list.Add(f);
			}
		}
		}catch(UnauthorizedAccessException){
			// The failing folder is recorded, and whatever entries were gathered before the
			// exception are still returned.
			if(errorPaths != null)
				errorPaths.Add(path);
		}catch(IOException){
			if(errorPaths != null)
				errorPaths.Add(path);
		}

		return list;
	}

	/// <summary>
	/// データサイズを文字列に変換する
	/// バイナリプレフィックスで最適な単位に変換（ Kibi = K = 1024^1 ）
	/// </summary>
	/// <param name="size">大きさ</param>
	/// <returns>変換した文字列</returns>
	public static string ConvertToDataSize(long size)
	{
		return ConvertToDataSize(size, SizeSuffix.SUITABLE, true);
	}
	/// <summary>
	/// データサイズを文字列に変換する
	/// バイナリプレフィックスで指定した単位に変換（ Kibi = K = 1024^1 ）
	/// </summary>
	/// <param name="size">大きさ</param>
	/// <param name="sizeSuffix">単位の指定</param>
	/// <param name="grouping">桁区切りを加えるかどうか</param>
	/// <returns>変換した文字列</returns>
	public static string ConvertToDataSize(long size, SizeSuffix sizeSuffix, bool grouping)
	{
		string suffix = "";
		long q = 1;
		// The unit is chosen from the absolute value, while the division below uses the signed
		// size, so the sign is kept in the output.
		long l = Math.Abs(size);
		switch(sizeSuffix){
		case SizeSuffix.KILO:		q = 1024;	//1024^1
									suffix = "K";	break;
		case SizeSuffix.MEGA:		q = 1048576;	//1024^2
									suffix = "M";	break;
		case SizeSuffix.GIGA:		q = 1073741824;	//1024^3
									suffix = "G";	break;
		case SizeSuffix.TERA:		q = 1099511627776L;	//1024^4
									suffix = "T";	break;
		// Example: 1536 bytes reaches the K branch, q is 1024, and the result is 1.5, formatted as
		// "1.5K". Below 1024, q stays 1 and no suffix is added, so 500 becomes "500.0".
		case SizeSuffix.SUITABLE:	if(l >= 1099511627776L){	q = 1099511627776L;
										suffix = "T";
									}else if(l >= 1073741824){	q = 1073741824;
										suffix = "G";
									}else if(l >= 1048576){		q = 1048576;
										suffix = "M";
									}else if(l >= 1024){		q = 1024;
										suffix = "K";
									}
									break;
		case SizeSuffix.NONE:		q = 1;	break;
		}
		// With a fixed unit, a value under one unit gets two decimals; for example, 512 bytes with
		// KILO gives 0.5, formatted as "0.50K".
		double a = (double)size / (double)q;
		// N inserts group separators according to the current culture and F does not. For example,
		// 1234567 with NONE becomes "1,234,567.0" with grouping and "1234567.0" without.
		if(grouping){
			if(a < 1)
				return string.Format("{0:N2}" + suffix, a);
			else
				return string.Format("{0:N1}" + suffix, a);
		}else{
			if(a < 1)
				return string.Format("{0:F2}" + suffix, a);
			else
				return string.Format("{0:F1}" + suffix, a);
		}
	}
	
	//==================================================
	/// <summary>
	/// サイズ単位
	/// </summary>
	public enum SizeSuffix{
		/// <summary>
		/// NONE keeps plain bytes with no suffix, and SUITABLE picks the largest unit not exceeding
		/// the value.
		/// </summary>
		NONE, SUITABLE, KILO, MEGA, GIGA, TERA
	}
}

}
